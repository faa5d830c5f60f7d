/*
 * Shows a tutorial overlay. At load it finds the Tutorial entry in Menu/tutorial.xml whose name
 * equals m_TutName, so that field must be set before LoadContent runs. It loads that entry's image
 * or a default texture. Each draw advances a timer unless the game is paused, then fades the image
 * in at the bottom-right of the title-safe area and the current level name at the centre, on
 * separate timelines.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace GardaRix
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class Tutorial : DrawableGameComponent
    {
        Rectangle TitleSafe;
        SpriteBatch spriteBatch;
        Texture2D m_background_texture;
        Texture2D m_texture;

        /// <summary>
        /// Level-name timeline: 1 s fade in, 2 s hold, 1 s fade out, so the text is gone after 4 s.
        /// </summary>
        const float FADEINTIME = 1.0f;
        const float FADEHOLDTIME = 2.0f;
        const float FADEOUTTIME = 1.0f;

        /// <summary>
        /// Image timeline: 1 s fade in, 10 s hold, 1 s fade out, all scaled to a peak opacity of
        /// 0.75.
        /// </summary>
        const float FADEINTIMEIMAGE = 1.0f;
        const float FADEHOLDTIMEIMAGE = 10.0f;
        const float FADEOUTTIMEIMAGE = 1.0f;
        List<string> m_strings;

        float m_time;
        float m_time_image;
        public string m_TutName = "";

        public Tutorial(Game game)
            : base(game)
        {
            m_strings = new List<string>();
            m_strings.Clear();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            string path = System.IO.Path.Combine(Game.Content.RootDirectory, "Menu/tutorial.xml");
            // Without the file, loading stops here, so m_texture stays null and no image is drawn,
            // and TitleSafe keeps its default empty rectangle.
            if (System.IO.File.Exists(path) == false)
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, the XML loader does not fetch external resources that the document
            // refers to.
            doc.XmlResolver = null;

            doc.Load(path);
            XmlNode parent = doc["TutorialData"];
            
            XmlNode child = parent["Tutorial"];
            int index = 0;
            // The search walks sibling nodes from the first Tutorial element and stops at the
            // first matching name. If nothing matches, m_texture stays null.
            while (child != null)
            {
                if (child["name"] != null && child["name"].InnerText == m_TutName)
                {
                    if (child["image"] != null)
                    {
                        m_texture = Game.Content.Load<Texture2D>(@"textures\" + child["image"].InnerText);
                    }
                    else
                    {
                        m_texture = Game.Content.Load<Texture2D>(@"textures\Silver");
                    }
                    break;
                }
                index++;
                child = child.NextSibling;
            }

            TitleSafe = ((Game1)base.Game).GetTitleSafeArea(0.8f);

            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService));

            GraphicsDevice device = graphicsService.GraphicsDevice;

            DrawUtils.FuckingRenderState state = new DrawUtils.FuckingRenderState();
            DrawUtils.CopyRenderState(state, device.RenderState);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // Time advances in Draw rather than Update, and stops while the game is paused.
            if (!((Game1)Game).m_paused)
            {
                m_time += (float)gameTime.ElapsedGameTime.TotalSeconds;
                m_time_image += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            float alpha = 0;
            if (m_texture != null)
            {
                // The image's fade is computed from m_time. For example, at m_time = 11.5 the
                // alpha is (1 − 0.5/1)·0.75 = 0.375.
                if (m_time < FADEINTIMEIMAGE)
                {
                    alpha = (m_time / FADEINTIMEIMAGE) * 0.75f;
                }
                else if (m_time < FADEINTIMEIMAGE + FADEHOLDTIMEIMAGE)
                {
                    alpha = 0.75f;
                }
                else if (m_time < FADEINTIMEIMAGE + FADEHOLDTIMEIMAGE + FADEOUTTIMEIMAGE)
                {
                    alpha = (1.0f - ((m_time - (FADEINTIMEIMAGE + FADEHOLDTIMEIMAGE)) / FADEOUTTIMEIMAGE)) * 0.75f;
                }
                else
                {
                    alpha = 0;
                }

                Vector2 position = new Vector2(TitleSafe.Right, TitleSafe.Bottom);
                // The image keeps its native size, with its bottom-right corner on the title-safe
                // area's bottom-right corner.
                Rectangle dest = new Rectangle((int)(position.X - (m_texture.Width)), (int)(position.Y - (m_texture.Height)), m_texture.Width, m_texture.Height);
                spriteBatch.Draw(m_texture, dest, null, Color.White * alpha);
            }

            alpha = 0;
            if (m_time < FADEINTIME)
            {
                alpha = (m_time / FADEINTIME);
            }
            else if (m_time < FADEINTIME + FADEHOLDTIME)
            {
                alpha = 1.0f;
            }
            else if (m_time < FADEINTIME + FADEHOLDTIME + FADEOUTTIME)
            {
                // For example, at m_time = 3.5 the alpha is 1 − 0.5 = 0.5.
                alpha = 1.0f - ((m_time - (FADEINTIME + FADEHOLDTIME)) / FADEOUTTIME);
            }
            else
            {
                alpha = 0;
            }

            SpriteFont font = base.Game.Content.Load<SpriteFont>("EarsBoldITCBig");

            Vector2 nameSize = font.MeasureString(((Game1)Game).m_currentLevelNameMenu);
            // The name is centred horizontally, with its top edge on the title-safe area's
            // vertical midpoint.
            spriteBatch.DrawString(font, ((Game1)Game).m_currentLevelNameMenu, new Vector2(TitleSafe.Left + TitleSafe.Width * 0.5f - nameSize.X / 2, TitleSafe.Top + TitleSafe.Height * 0.5f), Color.White * alpha, 0f, new Vector2(0f), 1f, SpriteEffects.None, 0f);

            spriteBatch.End();
            DrawUtils.CopyRenderState(device.RenderState, state);
        }
    }
}
