using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;

namespace ImageManipulation
{
    /// <summary>
    /// Derived class that defines a quantizer that uses a specified color palette.
    /// </summary>
    public class PaletteQuantizer : Quantizer
    {
        /// <summary>
        /// Construct the palette quantizer.
        /// </summary>
        /// <param name="palette">ArrayList of System.Drawing.Color elements.
        /// If the quantizer is used to generate 4BPP or 8BPP images.
        /// <para>
        /// The palette does not need to be fully populated.  The engine will use as
        /// many entries as indicated in the palette supplied.</para></param>
        public PaletteQuantizer(ArrayList palette)
            : base(true)
        {
            // The cache maps a pixel's packed ARGB value to its chosen palette index, so each
            // distinct color is searched for only once.
            _colorMap = new Hashtable();
            _colors = new Color[palette.Count];
            palette.CopyTo(_colors);
        }

        /// <summary>
        /// Process the pixel in the first pass of the algorithm
        /// </summary>
        /// <param name="pixel">The pixel to quantize</param>
        /// <remarks>
        /// This function will return the nearest color to the pixel
        /// in the supplied palette.
        /// </remarks>
        unsafe protected override byte QuantizePixel(Color32* pixel)
        {
            // Stays zero when a transparent pixel finds no transparent palette entry, so index 0
            // is used then.
            byte paletteIndex = 0;
            int colorIndex = pixel->ARGB;

            // Check if this color is already mapped.
            if (_colorMap.ContainsKey(colorIndex))
                paletteIndex = (byte) _colorMap[colorIndex];
            else
            {
                // Fully transparent pixels match on alpha alone, so their RGB values are ignored.
                if (0 == pixel->Alpha)
                {
                    // Use the first fully transparent entry in the palette.
                    for (int index = 0; index < _colors.Length; index++)
                    {
                        if (0 == _colors[index].A)
                        {
                            paletteIndex = (byte) index;
                            break;
                        }
                    }
                }
                else
                {
                    // Init the minimum distance
                    int leastDistance = int.MaxValue;
                    int red = pixel->Red;
                    int green = pixel->Green;
                    int blue = pixel->Blue;

                    // Loop through the entire palette, looking for the closest color match.
                    for (int index = 0; index < _colors.Length; index++)
                    {
                        // Distance uses only RGB; palette alpha plays no part for non-transparent
                        // pixels.
                        Color paletteColor = _colors[index];
                        int redDistance = paletteColor.R - red;
                        int greenDistance = paletteColor.G - green;
                        int blueDistance = paletteColor.B - blue;

                        // The distance squared.
                        int distance = redDistance * redDistance + 
                                       greenDistance * greenDistance + 
                                       blueDistance * blueDistance;

                        // Strict less-than keeps the earliest entry on a tie, so palette order
                        // decides equal-distance matches.
                        if (distance < leastDistance)
                        {
                            paletteIndex = (byte) index;
                            leastDistance = distance;

                            // And if it's an exact match, exit the loop.
                            if (0 == distance)
                            {
                                break;
                            }
                        }
                    }
                }

                // Every color is cached after its first lookup, so the search runs once per
                // distinct ARGB value.
                _colorMap.Add(colorIndex, paletteIndex);
            }

            return paletteIndex;
        }

        /// <summary>
        /// Copy the supplied colors into the palette
        /// </summary>
        /// <param name="palette">The palette to fill</param>
        /// <returns>The filled palette</returns>
        protected override ColorPalette GetPalette(ColorPalette palette)
        {
            // Only as many entries as the supplied palette holds are written; any later entries of
            // the target palette keep their values. More colors than the target has entries would
            // overrun it.
            for (int index = 0; index < _colors.Length; index++)
            {
                palette.Entries[index] = _colors[index];
            }
            return palette;
        }

        #region Private Fields

        private Hashtable _colorMap;
        /// <summary>
        /// Keeps the caller's order, so an index returned by QuantizePixel lines up with the entry
        /// written by GetPalette.
        /// </summary>
        private Color[] _colors;      // The original, unsorted color array

        #endregion
    }
}
