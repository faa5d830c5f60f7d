// Stands in for the SwfSharp core's movie loader and player (a plain stand-in for the Flash player): reads a SWF
// file's header (FWS, or CWS with zlib) and its SetBackgroundColor/ShowFrame/End tags, plays the frames at the
// movie's frame rate and draws each frame's stage background through an IRenderer. Other tags are skipped.
namespace SwfSharp
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;

    /// <summary>
    /// One frame of a movie.
    /// </summary>
    public class SwfFrame
    {
        /// <summary>
        /// The stage colour in force at this frame.
        /// </summary>
        public RGBA Background;
    }

    /// <summary>
    /// A loaded movie.
    /// </summary>
    public class SwfTemplate
    {
        /// <summary>
        /// The stage rectangle, in twips.
        /// </summary>
        public Rect FrameSize;

        /// <summary>
        /// The frames per second.
        /// </summary>
        public float FrameRate;

        /// <summary>
        /// The frames, one per ShowFrame tag.
        /// </summary>
        public List<SwfFrame> Frames = new List<SwfFrame>();

        /// <summary>
        /// Loads a SWF file.
        /// </summary>
        public static SwfTemplate LoadSwf(string path)
        {
            var template = new SwfTemplate();
            using (var file = File.OpenRead(path))
            {
                var header = new byte[8];
                file.ReadExactly(header);
                if ((header[0] != (byte)'F' && header[0] != (byte)'C') || header[1] != (byte)'W' || header[2] != (byte)'S')
                {
                    throw new InvalidDataException("Not a SWF file: " + path);
                }

                Stream body = header[0] == (byte)'C' ? new ZLibStream(file, CompressionMode.Decompress) : file;
                var data = new MemoryStream();
                body.CopyTo(data);
                var bytes = data.ToArray();

                // RECT: 5 bits of field size, then Xmin, Xmax, Ymin, Ymax as signed fields of that size.
                var bit = 0;
                Func<int, int> bits = n =>
                    {
                        var v = 0;
                        for (var i = 0; i < n; i++, bit++)
                        {
                            v = (v << 1) | ((bytes[bit >> 3] >> (7 - (bit & 7))) & 1);
                        }

                        return v;
                    };
                var size = bits(5);
                Func<int> signed = () => size == 0 ? 0 : (bits(size) << (32 - size)) >> (32 - size);
                template.FrameSize = new Rect(signed(), signed(), signed(), signed());
                var pos = (bit + 7) >> 3;
                template.FrameRate = bytes[pos + 1] + (bytes[pos] / 256f);
                pos += 4;

                var background = new RGBA(255, 255, 255, 255);
                while (pos + 2 <= bytes.Length)
                {
                    var code = BitConverter.ToUInt16(bytes, pos) >> 6;
                    var length = BitConverter.ToUInt16(bytes, pos) & 0x3f;
                    pos += 2;
                    if (length == 0x3f)
                    {
                        length = BitConverter.ToInt32(bytes, pos);
                        pos += 4;
                    }

                    if (code == 0)
                    {
                        break;
                    }

                    if (code == 1)
                    {
                        template.Frames.Add(new SwfFrame { Background = background });
                    }
                    else if (code == 9)
                    {
                        background = new RGBA(bytes[pos], bytes[pos + 1], bytes[pos + 2], 255);
                    }

                    pos += length;
                }
            }

            return template;
        }

        /// <summary>
        /// Starts playing the movie through a renderer.
        /// </summary>
        public IRoot Create(IRenderer renderer)
        {
            return new SwfRoot(this, renderer);
        }

        /// <summary>
        /// A playing movie.
        /// </summary>
        private class SwfRoot : IRoot
        {
            private readonly SwfTemplate m_definition;

            private readonly IRenderer m_renderer;

            /// <summary>
            /// The seconds played.
            /// </summary>
            private float m_time;

            public SwfRoot(SwfTemplate definition, IRenderer renderer)
            {
                this.m_definition = definition;
                this.m_renderer = renderer;
            }

            public SwfTemplate Definition => this.m_definition;

            public int CurrentFrame { get; private set; }

            public void Update(float seconds)
            {
                this.m_time += seconds;
                this.CurrentFrame = Math.Max(0, Math.Min(this.m_definition.Frames.Count - 1, (int)(this.m_time * this.m_definition.FrameRate)));
            }

            public void Draw()
            {
                this.m_renderer.BeginDraw(this.m_definition.FrameSize, this.m_definition.Frames[this.CurrentFrame].Background);
                this.m_renderer.EndDraw();
            }
        }
    }
}
