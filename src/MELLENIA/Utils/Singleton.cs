namespace MELLENIA.Utils
{
    /// <summary>
    /// Lazily created single instance of a plain class.
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new T();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Forgets the instance; the next Instance call creates a new one.
        /// </summary>
        public static void DropInstance()
        {
            _instance = null;
        }
    }
}
