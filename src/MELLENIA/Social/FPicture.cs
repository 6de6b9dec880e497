using System;

namespace MELLENIA.Social
{
    /// <summary>
    /// The "picture" object of a Graph API user: { "data": { "url": ... } }.
    /// </summary>
    [Serializable]
    public class FPicture
    {
        public FPictureData data;
    }

    [Serializable]
    public class FPictureData
    {
        public string url;
    }
}
