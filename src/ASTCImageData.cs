/*
 * Wraps an ASTC file as a 16-byte header followed by compressed block data. It either parses one
 * from bytes or builds one from a Unity texture format, a size and a payload. The byte-array
 * constructor copies the header fields and checks the four magic bytes; only when they match does
 * it split off the payload and keep the whole array. The options constructor fills the header
 * itself and assembles header plus payload into a new array. Sizes are stored as three
 * little-endian bytes per axis, and every public getter returns null while isValid is false.
 */
using UnityEngine;

/// Wrapper around array of bytes that contains image data in ASTC format.
/// Can provide all the available information from that data, such as image dimensions,
/// pixel data raw bytes, ASTC format to which it corresponds, etc.
public class ASTCImageData
{
    /// Respresents the header of an ASTC image
    /// For info on ASTC specification:
    /// https://www.khronos.org/registry/OpenGL/extensions/KHR/KHR_texture_compression_astc_hdr.txt
    public struct ASTCHeader
    {
        // 4 byte field that identifies this file as containing ASTC data
        public byte[] magicNumbers;
        // Block dimensions in the x, y and z axis
        public byte blockDimensionX;
        public byte blockDimensionY;
        public byte blockDimensionZ;
        // Image dimensions in the x, y and z axis
        public byte[] sizeX;
        public byte[] sizeY;
        public byte[] sizeZ;
    }

    /// <summary>
    /// Header layout: bytes 0-3 magic, 4-6 block dimensions X/Y/Z, 7-9 sizeX, 10-12 sizeY, 13-15
    /// sizeZ; pixel data starts at byte 16.
    /// </summary>
    private const int HeaderFieldNum = 16;
    /// <summary>
    /// 8 and 16 are the shifts for the second and third size bytes; MaxByteNum is 256 (the byte is
    /// promoted to int before shifting), the base used to split and rebuild sizes.
    /// </summary>
    private const int ByteSize = ((byte)1 << 3);
    private const int ByteSizeX2 = ((byte)1 << 4);
    private const int MaxByteNum = ((byte)1 << ByteSize);

    /// <summary>
    /// allBytes holds header plus payload, while rawTextureData holds the payload only.
    /// </summary>
    private byte[] allBytes;
    private ASTCHeader header;
    private byte[] rawTextureData;
    private bool isValid;

    // Identifies ASTC files
    private readonly byte[] ASTCMagicNumbers = new byte[] {0x13, 0xAB, 0xA1, 0x5C};

    /// Initialize from existing data
    public ASTCImageData(byte[] bytes)
    {
        // Starts valid so the two checks below only need to clear it; on failure allBytes stays
        // null.
        isValid = true;

        // Check if data is correct
        if (bytes == null || bytes.Length < HeaderFieldNum)
        {
            isValid = false;
        }
        else
        {
            // The header is read before the magic check because HasASTCMagicNumber compares
            // header.magicNumbers, not the raw bytes.
            SetupHeader(bytes);
            if (!HasASTCMagicNumber())
            {
                isValid = false;
            }
        }

        if (!isValid)
        {
            rawTextureData = null;
            return;
        }

        // A 16-byte input passes both checks and yields an empty payload.
        SetupRawTextureData(bytes);
        allBytes = bytes;
    }

    /// Initialize from options
    public ASTCImageData(TextureFormat format, int sizeX, int sizeY, byte[] rawTexData)
    {
        // Initialize ASTC header
        header.magicNumbers = ASTCMagicNumbers;
        // Formats outside the six ASTC_RGB ones give 1, so the header records 1x1 blocks; only
        // square blocks are written, with Z block size and depth fixed at 1 for a 2D image.
        byte dimensions = GetDimensionsForFormat(format);
        header.blockDimensionX = dimensions;
        header.blockDimensionY = dimensions;
        header.blockDimensionZ = 1;
        // Calculate image dimensions
        header.sizeX = new byte[3];
        // Little-endian split: sizeX 1000 gives 1000%256=232, 1000>>8=3, 1000>>16=0, so the bytes
        // are {232,3,0}; three bytes hold values up to 16777215.
        header.sizeX[0] = (byte)((sizeX) % MaxByteNum);
        header.sizeX[1] = (byte)((sizeX >> ByteSize) % MaxByteNum);
        header.sizeX[2] = (byte)((sizeX >> ByteSizeX2) % MaxByteNum);

        header.sizeY = new byte[3];
        header.sizeY[0] = (byte)((sizeY) % MaxByteNum);
        header.sizeY[1] = (byte)((sizeY >> ByteSize) % MaxByteNum);
        header.sizeY[2] = (byte)((sizeY >> ByteSizeX2) % MaxByteNum);

        header.sizeZ = new byte[3];
        header.sizeZ[0] = 1;
        header.sizeZ[1] = 0;
        header.sizeZ[2] = 0;

        // The caller's array is kept by reference here, while allBytes below gets its own copy.
        rawTextureData = rawTexData;

        // Construct byte array that contains whole image
        allBytes = new byte[rawTexData.Length + HeaderFieldNum];
        // Copy fields
        for (int i = 0; i < 4; ++i)
        {
            // Writes the same offsets SetupHeader reads, so bytes built here parse back to the
            // same header.
            allBytes[i] = header.magicNumbers[i];
        }
        allBytes[4] = header.blockDimensionX;
        allBytes[5] = header.blockDimensionY;
        allBytes[6] = header.blockDimensionZ;
        for (int i = 0; i < 3; ++i)
        {
            allBytes[7 + i] = header.sizeX[i];
            allBytes[10 + i] = header.sizeY[i];
            allBytes[13 + i] = header.sizeZ[i];
        }
        for (int i = 0; i < rawTexData.Length; ++i)
        {
            allBytes[16 + i] = rawTexData[i];
        }

        isValid = true;
    }

    /// Initialize ASTC header from byte array
    private void SetupHeader(byte[] bytes)
    {
        // Needs at least 16 bytes; the byte-array constructor checks the length before calling.
        header.magicNumbers = new byte[4];
        for (int i = 0; i < 4; ++i)
        {
            header.magicNumbers[i] = bytes[i];
        }
        header.blockDimensionX = bytes[4];
        header.blockDimensionY = bytes[5];
        header.blockDimensionZ = bytes[6];
        header.sizeX = new byte[3];
        for (int i = 0; i < 3; ++i)
	    {
            header.sizeX[i] = bytes[7 + i];
	    }
        header.sizeY = new byte[3];
	    for (int i = 0; i < 3; ++i)
	    {
            header.sizeY[i] = bytes[10 + i];
	    }
        header.sizeZ = new byte[3];
	    for (int i = 0; i < 3; ++i)
	    {
            header.sizeZ[i] = bytes[13 + i];
	    }
    }

    /// Read pixel data from the given byte array
    private void SetupRawTextureData(byte[] bytes)
    {
        rawTextureData = new byte[bytes.Length - HeaderFieldNum];
        for (int i = 0; i < bytes.Length - HeaderFieldNum; ++i)
        {
            rawTextureData[i] = bytes[HeaderFieldNum + i];
        }
    }

    /// Is this data stored in ASTC format
    public bool IsValidASTCImage()
    {
        return isValid;
    }

    /// <summary>
    /// Only the X and Y block sizes are compared, and they must match one of six square sizes: 6,6
    /// gives ASTC_RGB_6x6, while 6,5 or 7,7 give null even for valid data.
    /// </summary>
    public TextureFormat? GetASTCFormat()
    {
        if (!isValid)
        {
            return null;
        }
        if (header.blockDimensionX == 4 && header.blockDimensionY == 4)
        {
                return TextureFormat.ASTC_RGB_4x4;
        }
        if (header.blockDimensionX == 5 && header.blockDimensionY == 5)
        {
            return TextureFormat.ASTC_RGB_5x5;
        }
        if (header.blockDimensionX == 6 && header.blockDimensionY == 6)
        {
            return TextureFormat.ASTC_RGB_6x6;
        }
        if (header.blockDimensionX == 8 && header.blockDimensionY == 8)
        {
            return TextureFormat.ASTC_RGB_8x8;
        }
        if (header.blockDimensionX == 10 && header.blockDimensionY == 10)
        {
            return TextureFormat.ASTC_RGB_10x10;
        }
        if (header.blockDimensionX == 12 && header.blockDimensionY == 12)
        {
            return TextureFormat.ASTC_RGB_12x12;
        }
        return null;
    }

    public int[] GetASTCDimensions()
    {
        if (!isValid)
        {
            return null;
        }
        var dimensions = new int[3];
        // Rebuilds each size from its three bytes: {232,3,0} gives 232 + 3*256 + 0*65536 = 1000.
        dimensions[0] = header.sizeX[0] + header.sizeX[1] * MaxByteNum + header.sizeX[2] * MaxByteNum * MaxByteNum;
        dimensions[1] = header.sizeY[0] + header.sizeY[1] * MaxByteNum + header.sizeY[2] * MaxByteNum * MaxByteNum;
        dimensions[2] = header.sizeZ[0] + header.sizeZ[1] * MaxByteNum + header.sizeZ[2] * MaxByteNum * MaxByteNum;
        return dimensions;
    }

    /// <summary>
    /// Returns the full file bytes with the header included; GetRawPixelData returns only the part
    /// after byte 16.
    /// </summary>
    public byte[] GetRawTextureData()
    {
        if (!isValid)
        {
            return null;
        }
        return allBytes;
    }

    public byte[] GetRawPixelData()
    {
        if (!isValid)
        {
            return null;
        }
        return rawTextureData;
    }

    /// <summary>
    /// Stops at the first of the four bytes that differs from ASTCMagicNumbers.
    /// </summary>
    private bool HasASTCMagicNumber()
    {
        bool isASTCFile = true;
        for (int i = 0; i < 4; ++i)
        {
            isASTCFile = isASTCFile && header.magicNumbers[i] == ASTCMagicNumbers[i];
            if (!isASTCFile)
            {
                break;
            }
        }
        return isASTCFile;
    }

    /// <summary>
    /// Accepts exactly the six formats that GetDimensionsForFormat maps and GetASTCFormat returns.
    /// </summary>
    public static bool IsASTCFormat(UnityEngine.TextureFormat format)
    {
        switch (format)
        {
            case TextureFormat.ASTC_RGB_4x4:
            case TextureFormat.ASTC_RGB_5x5:
            case TextureFormat.ASTC_RGB_6x6:
            case TextureFormat.ASTC_RGB_8x8:
            case TextureFormat.ASTC_RGB_10x10:
            case TextureFormat.ASTC_RGB_12x12:
                {
                    return true;
                }
            default:
                {
                    return false;
                }
        }
    }

    private byte GetDimensionsForFormat(TextureFormat format)
    {
        switch (format)
        {
            case TextureFormat.ASTC_RGB_4x4:
                {
                    return 4;
                }
            case TextureFormat.ASTC_RGB_5x5:
                {
                    return 5;
                }
            case TextureFormat.ASTC_RGB_6x6:
                {
                    return 6;
                }
            case TextureFormat.ASTC_RGB_8x8:
                {
                    return 8;
                }
            case TextureFormat.ASTC_RGB_10x10:
                {
                    return 10;
                }
            case TextureFormat.ASTC_RGB_12x12:
                {
                    return 12;
                }
            default:
                {
                    return 1;
                }
        }
    }
}
