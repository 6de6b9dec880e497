using System;

namespace Jalrarex.Media.Images.Png
{
    /// <summary>
    /// The bits of the PNG colour type byte: 0 gray, 2 colour, 3 palette, 4 gray with alpha, 6
    /// colour with alpha.
    /// </summary>
    [Flags]
    public enum ImageColorType : byte
    {
        None = 0,
        Palette = 1,
        Color = 2,
        Alpha = 4
    }
}
