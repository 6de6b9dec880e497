public static class ApplicationVersion
{
    /// <summary>
    /// Major 3, minor 4, build 0, revision 187; System.Version compares in that order.
    /// </summary>
    public static readonly System.Version version = new System.Version(3, 4, 0, 187);
}
