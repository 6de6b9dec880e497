namespace Jalrarex.Utility
{
    /// <summary>
    /// Highest byte first (network order, PNG).
    /// </summary>
    public sealed class BigEndianBitConverter : EndianBitConverter
    {
        protected override bool IsLittleEndian
        {
            get { return false; }
        }
    }
}
