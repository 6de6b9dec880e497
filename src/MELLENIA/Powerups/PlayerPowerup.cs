/*
 * Serializable record pairing a powerup type with its count.
 */
using MELLENIA.Gameplay;
using System;

namespace MELLENIA.Powerups
{
    [Serializable]
    public class PlayerPowerup
    {
        public PowerupType Type;
        public int Count;
    }
}
