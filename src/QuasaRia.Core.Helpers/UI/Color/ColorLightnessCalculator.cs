using System;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Helpers.UI.Color
{
    /// <summary>
    /// The methods in this class are used to determine the perceived lightness of a color with a specified Red, Green and
    /// Blue values.
    ///
    /// The formula is taken from there: https://www.w3.org/TR/AERT/#color-contrast.
    /// </summary>
    public static class ColorLightnessCalculator
    {
        #region Public methods

        /// <summary>
        /// This method returns the perceived lightness of a color defined by the RGB parameters. The result is represented as a
        /// value between 0 and 1, where 0 equals to black and 1 equals to the white color.
        /// </summary>
        /// <param name="r">The red value component.</param>
        /// <param name="g">The green value component.</param>
        /// <param name="b">The blue value component.</param>
        /// <returns>The perceived value between 0 and 1.</returns>
        public static float CalculatePerceivedLightness(byte r, byte g, byte b)
        {
            // These are the sRGB luminance weights. They sum to 1, so the luminance y stays within
            // 0..1.
            const float LUMINANCE_CONSTANT_RED = 0.2126F;
            const float LUMINANCE_CONSTANT_GREEN = 0.7152F;
            const float LUMINANCE_CONSTANT_BLUE = 0.0722F;

            // Step 1 - Convert the RGB components to 0-1 values.
            float red = r / 255F;
            float green = g / 255F;
            float blue = b / 255F;

            // Step 2 - Compute the luminance value:
            var rLinear = ConvertRGBToLinear(red);
            var gLinear = ConvertRGBToLinear(green);
            var bLinear = ConvertRGBToLinear(blue);

            // White (255,255,255) gives y = 1 and L* = 116 - 16 = 100, so the method returns 1.
            // Black gives 0.
            var y = (LUMINANCE_CONSTANT_RED * rLinear) + (LUMINANCE_CONSTANT_GREEN * gLinear)
                    + (LUMINANCE_CONSTANT_BLUE * bLinear);

            // Step 3 - Use the luminance value to determine how the human eye perceives it.
            var lstar = ConvertLuminanceToPerceivedLightness(y);

            // Step 4
            Contract.Requires(lstar >= 0 && lstar <= 100, "PerceivedLightness should be between 0 and 100.");

            // L* is scaled from 0..100 to 0..1. For example, mid grey 128,128,128 gives y ≈ 0.216
            // and L* ≈ 53.6, returned as about 0.536.
            lstar /= 100F;// Normalize the value;

            return lstar;
        }

        #endregion

        #region Private methods

        private static float ConvertLuminanceToPerceivedLightness(float y)
        {
            // Step 4 - Defines methods used to determines the relative values for the human eye.
            if (y <= 216F / 24389F)
            {
                return y * 24389F / 27F;
            }

            return (float)(Math.Pow(y, 1F / 3F) * 116) - 16;
        }

        private static float ConvertRGBToLinear(float n)
        {   
            // Step 2 - convert to the expected raw RGB values.
            if (n <= 0.04045F)
            {
                return n / 12.92F;
            }
            double tail = (n + 0.055f) / 1.055f;
            float ex = 2.4F;
            return (float)Math.Pow(tail, ex);
        }

        #endregion
    }
}
