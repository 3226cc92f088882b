// Stand-in for the colour quantizer base that the project's PaletteQuantizer derives from, and for
// its OctreeQuantizer: only the members that the project calls, written from those callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ImageManipulation
{
    /// <summary>
    /// One 32bpp ARGB pixel, readable as its channels or as one packed value.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Color32
    {
        [FieldOffset(0)] public byte Blue;
        [FieldOffset(1)] public byte Green;
        [FieldOffset(2)] public byte Red;
        [FieldOffset(3)] public byte Alpha;
        [FieldOffset(0)] public int ARGB;
    }

    /// <summary>
    /// Turns an image into an 8bpp indexed bitmap: an optional first pass over every pixel, then the
    /// palette from GetPalette, then a second pass that writes the index QuantizePixel gives.
    /// </summary>
    public abstract class Quantizer
    {
        private readonly bool m_SinglePass;

        protected Quantizer(bool singlePass)
        {
            m_SinglePass = singlePass;
        }

        public unsafe Bitmap Quantize(Image source)
        {
            int width = source.Width;
            int height = source.Height;
            Bitmap output = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            using (Bitmap copy = new Bitmap(source))
            {
                Rectangle bounds = new Rectangle(0, 0, width, height);
                BitmapData sourceData = copy.LockBits(bounds, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    if (!m_SinglePass)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            Color32* pixel = (Color32*)((byte*)sourceData.Scan0 + y * sourceData.Stride);
                            for (int x = 0; x < width; x++, pixel++)
                            {
                                InitialQuantizePixel(pixel);
                            }
                        }
                    }
                    output.Palette = GetPalette(output.Palette);
                    BitmapData outputData = output.LockBits(bounds, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                    try
                    {
                        for (int y = 0; y < height; y++)
                        {
                            Color32* pixel = (Color32*)((byte*)sourceData.Scan0 + y * sourceData.Stride);
                            byte* index = (byte*)outputData.Scan0 + y * outputData.Stride;
                            for (int x = 0; x < width; x++, pixel++, index++)
                            {
                                *index = QuantizePixel(pixel);
                            }
                        }
                    }
                    finally
                    {
                        output.UnlockBits(outputData);
                    }
                }
                finally
                {
                    copy.UnlockBits(sourceData);
                }
            }
            return output;
        }

        /// <summary>
        /// Sees each pixel once before the palette is asked for; not called for a single pass.
        /// </summary>
        protected virtual unsafe void InitialQuantizePixel(Color32* pixel)
        {
        }

        protected abstract unsafe byte QuantizePixel(Color32* pixel);

        protected abstract ColorPalette GetPalette(ColorPalette original);
    }

    /// <summary>
    /// A plain stand-in: the palette is the maxColors most frequent colours, each channel cut to
    /// maxColorBits bits, and every pixel takes the nearest of them.
    /// </summary>
    public class OctreeQuantizer : Quantizer
    {
        private readonly int m_MaxColors;
        private readonly int m_Mask;
        private readonly Dictionary<int, int> m_Counts = new Dictionary<int, int>();
        private readonly Dictionary<int, byte> m_ColorMap = new Dictionary<int, byte>();
        private Color[] m_Colors = new Color[0];

        public OctreeQuantizer(int maxColors, int maxColorBits)
            : base(false)
        {
            m_MaxColors = Math.Min(maxColors, 256);
            int channel = (0xFF << (8 - maxColorBits)) & 0xFF;
            m_Mask = channel | (channel << 8) | (channel << 16) | (0xFF << 24);
        }

        protected override unsafe void InitialQuantizePixel(Color32* pixel)
        {
            int key = pixel->ARGB & m_Mask;
            int count;
            m_Counts.TryGetValue(key, out count);
            m_Counts[key] = count + 1;
        }

        protected override ColorPalette GetPalette(ColorPalette original)
        {
            List<KeyValuePair<int, int>> byCount = new List<KeyValuePair<int, int>>(m_Counts);
            byCount.Sort((a, b) => b.Value.CompareTo(a.Value));
            m_Colors = new Color[Math.Min(m_MaxColors, byCount.Count)];
            for (int index = 0; index < m_Colors.Length; index++)
            {
                m_Colors[index] = Color.FromArgb(byCount[index].Key);
                original.Entries[index] = m_Colors[index];
            }
            return original;
        }

        protected override unsafe byte QuantizePixel(Color32* pixel)
        {
            byte best;
            if (!m_ColorMap.TryGetValue(pixel->ARGB, out best))
            {
                int leastDistance = int.MaxValue;
                for (int index = 0; index < m_Colors.Length; index++)
                {
                    Color c = m_Colors[index];
                    int distance = Square(c.A - pixel->Alpha) + Square(c.R - pixel->Red)
                        + Square(c.G - pixel->Green) + Square(c.B - pixel->Blue);
                    if (distance < leastDistance)
                    {
                        leastDistance = distance;
                        best = (byte)index;
                    }
                }
                m_ColorMap[pixel->ARGB] = best;
            }
            return best;
        }

        private static int Square(int value)
        {
            return value * value;
        }
    }
}
