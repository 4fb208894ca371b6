// Stands in for the Autodesk AutoCAD .NET API (Autodesk.AutoCAD.Colors); no product code recalled, written from the plug-in's calls.
using System;

namespace Autodesk.AutoCAD.Colors;

public enum ColorMethod
{
    ByLayer = 192,
    ByBlock = 193,
    ByColor = 194,
    ByAci = 195,
}

// A colour by layer (index 256), by block (index 0), by colour index (1-255) or by RGB value;
// an RGB colour answers the nearest colour index, an index colour the RGB value of the index.
public sealed class Color
{
    static readonly System.Drawing.Color[] palette = BuildPalette();
    readonly System.Drawing.Color rgb;
    Color(ColorMethod method, short index, System.Drawing.Color rgb) { ColorMethod = method; ColorIndex = index; this.rgb = rgb; }
    public ColorMethod ColorMethod { get; }
    public short ColorIndex { get; }
    public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
    public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
    public System.Drawing.Color ColorValue => rgb;
    public static Color FromColor(System.Drawing.Color color)
    {
        short best = 1;
        for (short i = 1; i < 256; i++)
            if (Distance(palette[i], color) < Distance(palette[best], color)) best = i;
        return new Color(ColorMethod.ByColor, best, System.Drawing.Color.FromArgb(color.R, color.G, color.B));
    }
    public static Color FromColorIndex(ColorMethod method, short index) =>
        method == ColorMethod.ByLayer || index == 256 ? new Color(ColorMethod.ByLayer, 256, palette[7]) :
        method == ColorMethod.ByBlock || index == 0 ? new Color(ColorMethod.ByBlock, 0, palette[7]) :
        index is >= 1 and <= 255 ? new Color(method, index, palette[index]) : throw new Runtime.Exception("eInvalidInput");
    public override bool Equals(object obj) => obj is Color c && c.ColorMethod == ColorMethod && c.ColorIndex == ColorIndex && c.rgb.ToArgb() == rgb.ToArgb();
    public override int GetHashCode() => ColorIndex ^ rgb.ToArgb();
    static int Distance(System.Drawing.Color a, System.Drawing.Color b) => (a.R - b.R) * (a.R - b.R) + (a.G - b.G) * (a.G - b.G) + (a.B - b.B) * (a.B - b.B);

    // Index colours: 1-7 the primaries, 8-9 greys, 10-249 24 hues in steps of 15 degrees, each at
    // five brightnesses in full and half saturation, 250-255 greys.
    static System.Drawing.Color[] BuildPalette()
    {
        var p = new System.Drawing.Color[256];
        int[][] basic = { new[] { 0, 0, 0 }, new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 }, new[] { 0, 255, 255 }, new[] { 0, 0, 255 }, new[] { 255, 0, 255 }, new[] { 255, 255, 255 }, new[] { 128, 128, 128 }, new[] { 192, 192, 192 } };
        for (int i = 0; i < 10; i++) p[i] = System.Drawing.Color.FromArgb(basic[i][0], basic[i][1], basic[i][2]);
        int[] value = { 255, 204, 153, 127, 76 };
        for (int i = 10; i < 250; i++)
        {
            double hue = (i / 10 - 1) * 15, v = value[i % 10 / 2], s = i % 2 == 0 ? 1 : 0.5;
            double f = hue / 60 - Math.Floor(hue / 60), lo = v * (1 - s), dn = v * (1 - s * f), up = v * (1 - s * (1 - f));
            var rgb = (int)(hue / 60) switch { 0 => (v, up, lo), 1 => (dn, v, lo), 2 => (lo, v, up), 3 => (lo, dn, v), 4 => (up, lo, v), _ => (v, lo, dn) };
            p[i] = System.Drawing.Color.FromArgb((int)rgb.Item1, (int)rgb.Item2, (int)rgb.Item3);
        }
        int[] grey = { 51, 80, 105, 130, 190, 255 };
        for (int i = 0; i < 6; i++) p[250 + i] = System.Drawing.Color.FromArgb(grey[i], grey[i], grey[i]);
        return p;
    }
}
