/*
 * Draws one texture, named in an XML node, stretched over the whole viewport as a menu background.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Xml;

namespace GardaRix
{
    /// <summary>
    /// Displays a full screen 
    /// </summary>
    class MenuWidget_Background : IMenuWidget
    {
        Texture2D m_texture;
        SpriteBatch m_batch;

        Rectangle m_titleSafe;

        Rectangle m_dest;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="node"></param>
        /// <param name="content"></param>
        /// <param name="spriteBatch"></param>
        /// <param name="game"></param>
        public MenuWidget_Background(XmlNode node, ContentManager content, SpriteBatch spriteBatch, Game game)
        {
            // The node must be an element with a texture child whose name attribute gives a file
            // under Textures; for example, name="sky" loads Textures\sky.
            XmlElement xmlElem = (XmlElement)node;
            XmlNode textureNode;

            textureNode = xmlElem["texture"];

            try
            {
                string fileName = @"Textures\" + textureNode.Attributes["name"].Value;
                m_texture = content.Load<Texture2D>(fileName);
            }
            catch
            {
                // A failed load is logged and leaves m_texture null, which makes Draw skip this
                // widget.
                string fileName = @"Textures\" + textureNode.Attributes["name"].Value;
                System.Diagnostics.Trace.WriteLine("Failed to load " + fileName);

                m_texture = null;
            }

            m_batch = spriteBatch;

            // The title-safe area is taken at 0.8 scale. The destination below uses the viewport
            // size at construction, so later viewport changes do not move it.
            m_titleSafe = ((Game1)game).GetTitleSafeArea(.8f);

            //Compute destination
            m_dest = new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);
        }

        public void Update(GameTime time)
        {
        }

        public void Draw(GameTime time)
        {
            if(m_texture != null)
            {
                // Each draw runs its own Begin/End on the shared batch, so it must not be called
                // while that batch is already between Begin and End.
                m_batch.Begin();

                m_batch.Draw(m_texture, m_dest, null, Color.White);

                m_batch.End();
            }
        }
    }
}
