/*
 * Answers colour-type questions for a PNG header by testing flag bits of ImageColorType, either on
 * the value itself or on an IImageInfo's ColorType. The IImageInfo overloads throw
 * ArgumentNullException for null and forward to the flag tests, and Channels builds its count from
 * IsColor and IsAlpha.
 */
using System;

namespace Jalrarex.Media.Images.Png
{
    public static class ImageInfoExtensions
    {
        public static bool IsGrayscale(this ImageColorType colorType)
        {
            // Clears the Alpha bit and requires nothing else to be set, so grayscale with or
            // without alpha counts, while any Palette or Color bit makes the result false.
            return (byte)(colorType & ~ImageColorType.Alpha) == (byte)ImageColorType.None;
        }

        public static bool IsPalette(this ImageColorType colorType)
        {
            return (colorType & ImageColorType.Palette) == ImageColorType.Palette;
        }

        public static bool IsColor(this ImageColorType colorType)
        {
            return (colorType & ImageColorType.Color) == ImageColorType.Color;
        }

        public static bool IsAlpha(this ImageColorType colorType)
        {
            return (colorType & ImageColorType.Alpha) == ImageColorType.Alpha;
        }

        public static bool IsGrayscale(this IImageInfo imageInfo)
        {
            if (imageInfo == null)
            {
                throw new ArgumentNullException("imageInfo");
            }

            return IsGrayscale(imageInfo.ColorType);
        }

        public static bool IsPalette(this IImageInfo imageInfo)
        {
            if (imageInfo == null)
            {
                throw new ArgumentNullException("imageInfo");
            }

            return IsPalette(imageInfo.ColorType);
        }

        public static bool IsColor(this IImageInfo imageInfo)
        {
            if (imageInfo == null)
            {
                throw new ArgumentNullException("imageInfo");
            }

            return IsColor(imageInfo.ColorType);
        }

        public static bool IsAlpha(this IImageInfo imageInfo)
        {
            if (imageInfo == null)
            {
                throw new ArgumentNullException("imageInfo");
            }

            return IsAlpha(imageInfo.ColorType);
        }

        /// <summary>
        /// Starts from one sample per pixel, adds two when the Color bit is set and one for Alpha,
        /// so colour with alpha gives 4 and grayscale with alpha gives 2; a null argument surfaces
        /// as ArgumentNullException from IsColor.
        /// </summary>
        public static byte Channels(this IImageInfo imageInfo)
        {
            byte channels = 1;

            if (IsColor(imageInfo))
            {
                channels += 2;
            }

            if (IsAlpha(imageInfo))
            {
                channels += 1;
            }

            return channels;
        }
    }
}
