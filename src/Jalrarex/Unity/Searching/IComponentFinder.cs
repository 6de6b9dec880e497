namespace Jalrarex.Unity.Searching
{
    public interface IComponentFinder<T> : IFinder
    {
        new T Current { get; }
    }
}
