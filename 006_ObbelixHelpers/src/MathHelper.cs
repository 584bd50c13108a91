/*
 * Converts an HSV colour to an RGB byte triple by choosing one of six 60-degree hue sectors and
 * adding the offset m to every channel.
 */
using System;

namespace Obbelix.Helpers
{
    public static class MathHelper
    {
        /// <summary>
        /// HSV to RGB: hue in degrees (taken modulo 360), saturation and value from 0 to 1.
        /// </summary>
        public static (byte, byte, byte) HsvToColor(double hue, double saturation, double value)
        {
            // C# % keeps the sign of the dividend, so a hue of -30 becomes 330 here instead of
            // staying negative.
            hue = ((hue % 360) + 360) % 360;
            double c = value * saturation;
            double x = c * (1 - Math.Abs(hue / 60 % 2 - 1));
            double m = value - c;

            double r, g, b;
            // The sector number decides which channel gets c and which gets x; a hue below 360
            // makes the default sector 5.
            switch ((int)(hue / 60))
            {
                case 0: r = c; g = x; b = 0; break;
                case 1: r = x; g = c; b = 0; break;
                case 2: r = 0; g = c; b = x; break;
                case 3: r = 0; g = x; b = c; break;
                case 4: r = x; g = 0; b = c; break;
                default: r = c; g = 0; b = x; break;
            }

            return (ToByte(r + m), ToByte(g + m), ToByte(b + m));
        }

        private static byte ToByte(double value)
        {
            // Clamps to 0..1 before scaling, so 0.5 gives 128 and 1.2 gives 255.
            return (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
        }
    }
}
