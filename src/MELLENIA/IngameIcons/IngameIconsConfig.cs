/*
 * Serializable shape of the icon configuration: a list of avatar entries, each identified only by
 * a short code.
 */
using System;
using System.Collections.Generic;

namespace MELLENIA.IngameIcons
{
    [Serializable]
    public class IngameIconsConfig
    {
        public List<SpriteData> avatars;
    }

    [Serializable]
    public class SpriteData
    {
        public string shortCode;
    }
}
