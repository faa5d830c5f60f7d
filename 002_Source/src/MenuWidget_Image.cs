/*
 * Shows one texture at a fixed screen position on a menu, reading the texture name and coordinates
 * from the widget's XML node.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GardaRix;
using System.Globalization;
using System.Xml;

namespace GardaRix
{
    /// <summary>
    /// Displays a texture at a position: menu XML &lt;widget type="image"&gt;&lt;texture name="" x="" y=""/&gt;
    /// </summary>
    class MenuWidget_Image : IMenuWidget
    {
        Texture2D m_texture;
        SpriteBatch m_batch;
        Vector2 m_pos;

        public MenuWidget_Image(XmlNode node, ContentManager content, SpriteBatch spriteBatch, Game game)
        {
            XmlElement textureNode = ((XmlElement)node)["texture"];
            // The asset path is the given name inside the Textures folder.
            m_texture = content.Load<Texture2D>(@"Textures\" + textureNode.GetAttribute("name"));
            // Invariant culture makes a value such as "12.5" parse the same way on any system
            // locale.
            m_pos = new Vector2(float.Parse(textureNode.GetAttribute("x"), CultureInfo.InvariantCulture),
                float.Parse(textureNode.GetAttribute("y"), CultureInfo.InvariantCulture));
            m_batch = spriteBatch;
        }

        public void Update(GameTime time)
        {
        }
        public void Draw(GameTime time)
        {
            // Draw opens and closes its own batch, so it must be called outside any other
            // Begin/End pair on this SpriteBatch.
            m_batch.Begin();
            m_batch.Draw(m_texture, m_pos, Color.White);
            m_batch.End();
        }
    }
}
