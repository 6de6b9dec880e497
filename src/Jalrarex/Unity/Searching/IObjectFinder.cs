using UnityEngine;

namespace Jalrarex.Unity.Searching
{
    public interface IObjectFinder : IFinder
    {
        new Transform Current { get; }
    }
}
