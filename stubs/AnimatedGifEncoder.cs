// Stand-in for the AnimatedGifEncoder class that TemplateImageGeneratorWorker.GetAnimatedGif calls:
// it writes a GIF89a animation. System.Drawing's GIF encoder encodes each frame; its colour table
// and image data are spliced in here behind a graphic control block with the frame's delay and
// disposal, and the first frame is preceded by the looping block.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Gif.Components
{
    public class AnimatedGifEncoder
    {
        private Stream m_Out;
        private bool m_FirstFrame = true;
        private int m_Delay;
        private int m_Dispose;
        private int m_Repeat = -1;

        /// <summary>
        /// Kept for the caller: System.Drawing's encoder chooses each frame's colours.
        /// </summary>
        public void SetQuality(int quality)
        {
        }

        /// <summary>
        /// The GIF disposal method of the frames that follow (0 to 3).
        /// </summary>
        public void SetDispose(int code)
        {
            m_Dispose = code;
        }

        /// <summary>
        /// How often the animation plays again; 0 loops for ever, -1 (the default) plays it once.
        /// </summary>
        public void SetRepeat(int iterations)
        {
            m_Repeat = iterations;
        }

        /// <summary>
        /// How long the frames that follow show, in milliseconds.
        /// </summary>
        public void SetDelay(int milliseconds)
        {
            m_Delay = (milliseconds + 5) / 10;
        }

        public void Start(Stream output)
        {
            m_Out = output;
            m_FirstFrame = true;
        }

        public void AddFrame(Image image)
        {
            byte[] gif;
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Gif);
                gif = ms.ToArray();
            }
            if (m_FirstFrame)
            {
                Write(Encoding.ASCII.GetBytes("GIF89a"));
                WriteShort(image.Width);
                WriteShort(image.Height);
                Write(0x70, 0, 0); // no global colour table: every frame carries its own
                if (m_Repeat >= 0)
                {
                    Write(0x21, 0xFF, 11);
                    Write(Encoding.ASCII.GetBytes("NETSCAPE2.0"));
                    Write(3, 1);
                    WriteShort(m_Repeat);
                    Write(0);
                }
                m_FirstFrame = false;
            }
            SpliceFrame(gif);
        }

        public void Finish()
        {
            Write(0x3B);
            m_Out.Flush();
        }

        /// <summary>
        /// Copies the first image of an encoded GIF, giving it a local colour table and its own
        /// graphic control block.
        /// </summary>
        private void SpliceFrame(byte[] gif)
        {
            int globalBits = gif[10] & 7;
            int globalTableLength = TableLength(gif[10]);
            int pos = 13 + globalTableLength;
            int transparency = 0;
            int transparentIndex = 0;
            while (gif[pos] == 0x21)
            {
                if (gif[pos + 1] == 0xF9)
                {
                    transparency = gif[pos + 3] & 1;
                    transparentIndex = gif[pos + 6];
                }
                pos = SkipSubBlocks(gif, pos + 2);
            }
            // the graphic control block: disposal, transparency, delay in 1/100 s
            Write(0x21, 0xF9, 4, (m_Dispose & 7) << 2 | transparency);
            WriteShort(m_Delay);
            Write(transparentIndex, 0);

            int imagePacked = gif[pos + 9];
            int localTableLength = TableLength(imagePacked);
            m_Out.Write(gif, pos, 9);
            pos += 10;
            if (localTableLength > 0)
            {
                Write(imagePacked);
            }
            else
            {
                Write(0x80 | (imagePacked & 0x40) | globalBits);
                m_Out.Write(gif, 13, globalTableLength);
            }
            int end = SkipSubBlocks(gif, pos + localTableLength + 1);
            m_Out.Write(gif, pos, end - pos);
        }

        /// <summary>
        /// The byte length of the colour table that a packed field announces, 0 for none.
        /// </summary>
        private static int TableLength(int packed)
        {
            return (packed & 0x80) != 0 ? 3 << ((packed & 7) + 1) : 0;
        }

        private static int SkipSubBlocks(byte[] gif, int pos)
        {
            while (gif[pos] != 0)
            {
                pos += gif[pos] + 1;
            }
            return pos + 1;
        }

        private void WriteShort(int value)
        {
            Write(value & 0xFF, (value >> 8) & 0xFF);
        }

        private void Write(params int[] values)
        {
            foreach (int value in values)
            {
                m_Out.WriteByte((byte)value);
            }
        }

        private void Write(byte[] bytes)
        {
            m_Out.Write(bytes, 0, bytes.Length);
        }
    }
}
