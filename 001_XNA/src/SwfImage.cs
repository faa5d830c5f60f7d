namespace SwfSharp.XNA
{
    using System;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The swf image.
    /// </summary>
    internal class SwfImage : IImage, IDisposable
    {
        /// <summary>
        /// The m_def.
        /// </summary>
        private readonly IImageDef m_def;

        /// <summary>
        /// The m_owner.
        /// </summary>
        private readonly Renderer m_owner;

        /// <summary>
        /// The m_tex.
        /// </summary>
        private Texture2D m_tex;

        /// <summary>
        /// Initializes a new instance of the <see cref="SwfImage"/> class.
        /// </summary>
        /// <param name="owner">
        /// The owner.
        /// </param>
        /// <param name="def">
        /// The def.
        /// </param>
        public SwfImage(Renderer owner, IImageDef def)
        {
            this.m_owner = owner;
            this.m_def = def;
            var rawData = this.m_def.GetBitmapFlat();
            // Width and Height read m_def, so m_def must be assigned before the texture is created
            // here.
            this.m_tex = new Texture2D(owner.Device, this.Width, this.Height);
            // Each source pixel is copied channel by channel into an XNA Color. The flattened
            // bitmap must hold exactly Width * Height entries or SetData throws; a 4 x 3 image
            // needs 12.
            this.m_tex.SetData(rawData.Select(col => new Color(col.R, col.G, col.B, col.A)).ToArray());
        }

        #region IImage Members

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            this.m_tex.Dispose();
            // Cleared so the disposed texture is no longer reachable from this image.
            this.m_tex = null;
        }

        /// <summary>
        /// The apply.
        /// </summary>
        public void Apply()
        {
            // Sets this texture as the fill on the owner's effect for whatever it draws next.
            this.m_owner.Effect.FillTexture = this.m_tex;
        }

        /// <summary>
        /// Gets Width.
        /// </summary>
        public int Width
        {
            get
            {
                return this.m_def.Width;
            }
        }

        /// <summary>
        /// Gets Height.
        /// </summary>
        public int Height
        {
            get
            {
                return this.m_def.Height;
            }
        }
        #endregion
    }
}
