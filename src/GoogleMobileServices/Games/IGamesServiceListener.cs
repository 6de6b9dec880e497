using System;

namespace GoogleMobileServices.Games
{
    /// <summary>
    /// The object, named Name, that the Java games plugin sends its answers to.
    /// </summary>
    public interface IGamesServiceListener : IDisposable
    {
        string Name { get; }

        event EventHandler Connected;
    }
}
