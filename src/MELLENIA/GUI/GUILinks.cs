/*
 * Scene singleton that hands out textures assigned in the inspector; GetTexture2D matches names
 * exactly and returns a new blank 100×100 texture when no entry matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MELLENIA.Utils;

namespace MELLENIA.GUI
{
	public class GUILinks : UnitySingleton<GUILinks>
	{
		[SerializeField] private Texture2D defaultProfilePicture;
        [SerializeField] private List<GuiLinksTexture2D> Textures;
		
		
		public Texture2D DefaultProfilePicture { get { return defaultProfilePicture; } }
		
        public Texture2D GetTexture2D(string textureName)
        {
            var t = Textures.Find(x => x.TextureName == textureName);

            // A new texture is created on every miss, so repeated lookups of an unknown name each
            // allocate one.
            return t == null ? new Texture2D(100, 100) : t.Texture;
        }
    }
	
	[Serializable]
    public class GuiLinksTexture2D
    {
        public string TextureName;
        public Texture2D Texture;
    }
}
