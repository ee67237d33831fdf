// Stand-in for Teltano.Utils.AutoCAD: the AutoCAD colour index (ACI) table, computed: 1-9 the fixed
// colours, 10-249 24 hues (15 degrees apart) in five shades, each full and half-saturated,
// 250-255 greys.
using System;

namespace Teltano.Utils
{
    public static class AutoCAD
    {
        private static readonly int[] Fixed = { 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };
        private static readonly int[] Shade = { 255, 165, 127, 76, 38 };

        // "R,G,B" of colour index aci (wrapped into 1-255).
        public static string aci2rgb(int aci)
        {
            int i = ((aci - 1) % 255 + 255) % 255 + 1;
            int r, g, b;
            if (i < 10) { r = Fixed[i - 1] >> 16; g = (Fixed[i - 1] >> 8) & 255; b = Fixed[i - 1] & 255; }
            else if (i >= 250) r = g = b = new[] { 51, 91, 132, 173, 214, 255 }[i - 250];
            else
            {
                double h = (i / 10 - 1) * 15 / 60.0, v = Shade[i % 10 / 2], s = i % 2 == 0 ? 1 : 0.5;
                double C(double n) { double k = (n + h) % 6; return v * (1 - s * Math.Max(0, Math.Min(1, Math.Min(k, 4 - k)))); }
                r = (int)C(5); g = (int)C(3); b = (int)C(1);
            }
            return r + "," + g + "," + b;
        }
    }
}
