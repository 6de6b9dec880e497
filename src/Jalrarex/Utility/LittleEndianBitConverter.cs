namespace Jalrarex.Utility
{
    /// <summary>
    /// Lowest byte first (WAV).
    /// </summary>
    public sealed class LittleEndianBitConverter : EndianBitConverter
    {
        protected override bool IsLittleEndian
        {
            get { return true; }
        }
    }
}
