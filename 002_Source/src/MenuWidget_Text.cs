/*
 * Draws one configurable line of menu text. The constructor sets defaults and then reads the
 * attributes of every child element named "message" to choose font, position, scale, text, colour
 * and alignment. Later message children overwrite values set by earlier ones. Each Draw call runs
 * its own SpriteBatch Begin/End pass and shifts x left by the measured text width, whole or half,
 * for right or centre alignment. ChangeText swaps the string used on the next Draw, and Update
 * does nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Globalization;

namespace GardaRix
{
    public class MenuWidget_Text : IMenuWidget
    {
        const float DEFAULT_SCALE = 1.0f;
        const float DEFAULT_DEPTH = 1.0f;
        const float DEFAULT_ROTATION = 0.0f;
        SpriteFont m_font;
        Vector2 m_origin;
        Vector2 m_pos;
        float m_scale;
        float m_depth;
        float m_rotation;
        SpriteEffects m_effect;
        SpriteBatch m_batch;
        Color m_colour;
        string m_message;
        /// <summary>
        /// Only Center and Right change the drawn x; None and Left both draw from m_pos.X as given.
        /// </summary>
        Alignment m_alignment;
        /// <summary>
        /// Set once any of the r, g or b attributes appears, and never reset afterwards.
        /// </summary>
        bool m_rgb;
        byte m_red;
        byte m_green;
        byte m_blue;
        enum Alignment
        {
            None, Left, Right, Center
        };
        public MenuWidget_Text(XmlNode node, Microsoft.Xna.Framework.Content.ContentManager content, SpriteBatch spriteBatch, Microsoft.Xna.Framework.Game game)
        {
            m_batch = spriteBatch;
            m_colour = Color.White;
            m_origin = new Vector2(0.0f, 0.0f);
            m_pos = new Vector2(0.0f, 0.0f);
            m_scale = DEFAULT_SCALE;
            m_depth = DEFAULT_DEPTH;
            m_rotation = DEFAULT_ROTATION;
            m_effect = SpriteEffects.None;
            m_message = "no message";
            m_alignment = Alignment.None;
            m_rgb = false;
            m_red = 0;
            m_green = 0;
            m_blue = 0;

            // The node must be an XmlElement, because this cast throws for any other node type.
            XmlElement element = (XmlElement)node;
            foreach (XmlNode childnode in element.ChildNodes)
            {
                switch (childnode.Name)
                {
                    case "message":
                        if (childnode.Attributes["font"] != null)
                        {
                            m_font = game.Content.Load<SpriteFont>(childnode.Attributes["font"].Value);
                        }
                        if (childnode.Attributes["x"] != null)
                        {
                            // The compare is ordinal and case-sensitive, so only the exact word
                            // "center" is special here; any other value must parse as a number.
                            if (String.Compare("center", childnode.Attributes["x"].Value) == 0)
                            {
                                // Integer division, so a width of 1280 gives 640 and 1281 also
                                // gives 640. The Center alignment set here makes the text centre
                                // on that point, but an "align" attribute read later in the same
                                // node can replace it.
                                m_pos.X = game.GraphicsDevice.Viewport.Width / 2;
                                m_alignment = Alignment.Center;
                            }
                            else
                            {
                                // InvariantCulture makes "12.5" read as 12.5 whatever the
                                // machine's locale is.
                                m_pos.X = float.Parse(childnode.Attributes["x"].Value, CultureInfo.InvariantCulture);
                            }
                        }
                        if (childnode.Attributes["y"] != null)
                        {
                            m_pos.Y = float.Parse(childnode.Attributes["y"].Value, CultureInfo.InvariantCulture);
                        }
                        if (childnode.Attributes["scale"] != null)
                        {
                            m_scale = float.Parse(childnode.Attributes["scale"].Value, CultureInfo.InvariantCulture);
                        }
                        if (childnode.Attributes["text"] != null)
                        {
                            m_message = childnode.Attributes["text"].Value;
                        }
                        if (childnode.Attributes["colour"] != null)
                        {
                            // Names are matched case-sensitively. Any unlisted name leaves the
                            // current colour unchanged.
                            switch (childnode.Attributes["colour"].Value)
                            {
                                case "White":
                                    m_colour = Color.White;
                                    break;
                                case "Yellow":
                                    m_colour = Color.Yellow;
                                    break;
                                case "Black":
                                    m_colour = Color.Black;
                                    break;
                                case "Blue":
                                    m_colour = Color.Blue;
                                    break;
                                case "Green":
                                    m_colour = Color.Green;
                                    break;
                                case "Red":
                                    m_colour = Color.Red;
                                    break;
                                case "Gray":
                                    m_colour = Color.Gray;
                                    break;
                            }
                        }
                        // define alignment
                        if (childnode.Attributes["align"] != null)
                        {
                            switch (childnode.Attributes["align"].Value)
                            {
                                case "left":
                                    m_alignment = Alignment.Left;
                                    break;
                                case "right":
                                    m_alignment = Alignment.Right;
                                    break;
                                case "center":
                                case "centre":
                                    m_alignment = Alignment.Center;
                                    break;
                            }
                        }
                        // handle colour in 255 value format
                        if (childnode.Attributes["r"] != null)
                        {
                            // Convert.ToByte takes a decimal value from 0 to 255 and throws for
                            // anything outside that range or non-numeric. A channel that is not
                            // given stays at 0, so r="255" alone yields (255, 0, 0).
                            m_red = Convert.ToByte(childnode.Attributes["r"].Value); m_rgb = true;
                        }
                        if (childnode.Attributes["g"] != null)
                        {
                            m_green = Convert.ToByte(childnode.Attributes["g"].Value); m_rgb = true;
                        }
                        if (childnode.Attributes["b"] != null)
                        {
                            m_blue = Convert.ToByte(childnode.Attributes["b"].Value); m_rgb = true;
                        }
                        // The RGB colour overrides any named colour. Because m_rgb stays true,
                        // every later message child also ends with the RGB colour, even if it
                        // names one.
                        if (m_rgb)
                        {
                            m_colour = new Color(m_red, m_green, m_blue);
                        }

                        break;
                }
            }

        }

        public void Update(GameTime time)
        {

        }
        public void Draw(GameTime time)
        {
            Draw(m_message, m_pos.X, m_pos.Y, m_colour);
        }

        /// <summary>
        /// Begins and ends the batch itself, so it must not be called while the same batch is
        /// already between Begin and End. Example: with x = 640, Center alignment and a message
        /// measuring 200, the text is drawn at x = 540.
        /// </summary>
        void Draw(string message, float x, float y, Color colour)
        {
            m_batch.Begin();
            if (m_alignment == Alignment.Center)
            {
                x -= m_font.MeasureString(message).X / 2;
            }
            if (m_alignment == Alignment.Right)
            {
                x -= m_font.MeasureString(message).X;
            }
            // The origin is zero, so any rotation or scale pivots on the text's top-left corner.
            m_batch.DrawString(m_font, message, new Vector2(x, y), colour, m_rotation, m_origin, m_scale, m_effect, m_depth);
            m_batch.End();
        }
        public void ChangeText(String text)
        {
            // Alignment is measured again on each Draw, so a longer or shorter string stays
            // centred or right-aligned.
            m_message = text;
        }


        
    }
}
