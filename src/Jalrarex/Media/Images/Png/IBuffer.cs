namespace Jalrarex.Media.Images.Png
{
    public interface IBuffer
    {
        int Length { get; }

        byte GetValue(int index);

        void SetValue(int index, byte value);

        byte this[int index] { get; set; }
    }
}
