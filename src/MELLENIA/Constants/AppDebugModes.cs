/*
 * Groups fixed on/off flags, one per subsystem. Each is a const, so its value is built into every
 * reader and can't change while the app runs.
 */
using UnityEngine;

namespace MELLENIA.Constants
{
	public class AppDebugModes
	{
		public const bool PUSH_NOTIFICATIONS 	= false;
		public const bool GAMESPARKS 			= true;
		public const bool BACKEND_CONNECTION	= false;
		public const bool BACKEND_MESSAGES		= false;
		public const bool IN_APP_PURCHASES		= true;
		public const bool TWITTER				= false;
		public const bool FACEBOOK				= false;
		public const bool ANALYTICS				= false;
		public const bool BUNDLES				= true;
        public const bool DATA_REQUESTER        = false;
        public const bool QUIZ                  = false;
    }

}
