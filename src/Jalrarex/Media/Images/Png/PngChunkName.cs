/*
 * Lists the standard PNG chunk type names and reads the property bits that the PNG standard
 * encodes in the case of their letters. Each test first requires a non-null four-character name
 * and throws ArgumentException otherwise.
 */
using System;

namespace Jalrarex.Media.Images.Png
{
    public static class PngChunkName
    {
        #region Public constants

        public const string IHDR = "IHDR";
        public const string PLTE = "PLTE";
        public const string IDAT = "IDAT";
        public const string IEND = "IEND";
        public const string cHRM = "cHRM";
        public const string gAMA = "gAMA";
        public const string iCCP = "iCCP";
        public const string sBIT = "sBIT";
        public const string sRGB = "sRGB";
        public const string bKGD = "bKGD";
        public const string hIST = "hIST";
        public const string tRNS = "tRNS";
        public const string pHYs = "pHYs";
        public const string sPLT = "sPLT";
        public const string tIME = "tIME";
        public const string iTXt = "iTXt";
        public const string tEXt = "tEXt";
        public const string zTXt = "zTXt";

        #endregion

        /// <summary>
        /// Checks only the length, not which characters are used.
        /// </summary>
        public static bool Validate(string name)
        {
            return name != null && name.Length == 4;
        }

        public static bool IsCritical(string name)
        {
            if (!Validate(name))
            {
                throw new ArgumentException("name");
            }

            // An uppercase first letter marks a critical chunk; a lowercase one marks an ancillary
            // chunk.
            return Char.IsUpper(name[0]);
        }

        public static bool IsPublic(string name)
        {
            if (!Validate(name))
            {
                throw new ArgumentException("name");
            }

            return Char.IsUpper(name[1]);
        }

        public static bool IsSafeToCopy(string name)
        {
            if (!Validate(name))
            {
                throw new ArgumentException("name");
            }

            // A lowercase fourth letter marks a safe-to-copy chunk, so "IDAT" gives false and
            // "tEXt" gives true.
            return !Char.IsUpper(name[3]);
        }
    }
}
