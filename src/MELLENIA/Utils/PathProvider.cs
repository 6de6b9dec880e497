namespace MELLENIA.Utils
{
    /// <summary>
    /// Paths of the content embedded in the game (the Resources folder).
    /// </summary>
    public static class PathProvider
    {
        private const string EmbeddedResourceScheme = "res://";

        /// <summary>
        /// The path for Resources.Load: relative to the Resources folder, '/'-separated, no extension.
        /// </summary>
        public static string GetAbsoluteEmbeddedResourcePath(string relPath)
        {
            return StripExtension(relPath.Replace('\\', '/').TrimStart('/'));
        }

        /// <summary>
        /// The URL that the content loaders read from the Resources folder ("res://path").
        /// </summary>
        public static string GetAbsoluteEmbeddedResourceUrl(string relPath)
        {
            return EmbeddedResourceScheme + GetAbsoluteEmbeddedResourcePath(relPath);
        }

        private static string StripExtension(string path)
        {
            var dot = path.LastIndexOf('.');
            if (dot > path.LastIndexOf('/'))
            {
                return path.Substring(0, dot);
            }
            return path;
        }
    }
}
