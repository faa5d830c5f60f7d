using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GardaRix;
using SwfSharp360.Core;
using SwfSharp360.Render.Storage;
using SwfSharp360.Render;
using SwfSharp360.Core.Tags;
using Ixrero.Fonts;

namespace GardaRix
{
    class MenuWidget_Sprite : IMenuWidget
    {
        public MenuWidget_Sprite()
        {
        }

        public void Update(GameTime time)
        {
        }
        public void Draw(GameTime time)
        {
        }
    }
}
