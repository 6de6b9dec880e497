namespace Jalrarex.Unity.Searching
{
    public interface IFinder
    {
        object Current { get; }

        bool Next();
    }
}
