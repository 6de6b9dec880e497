/*
 * Holds a serializable energy amount and the time of its next regeneration, and formats both into
 * one readable string.
 */
using System;

namespace MELLENIA.PlayerProfile
{
    [Serializable]
    public class EnergyData
    {
        public int energyValue;
        public int nextRegenerationTime;

        /// <summary>
        /// Both fields start at zero until a caller sets them.
        /// </summary>
        public EnergyData ()
        {
        }

        public override string ToString()
        {
            return string.Format(
                "[EnergyData: energyValue={0}, nextRegenerationTime={1}]",
                energyValue, 
                nextRegenerationTime);
        }
    }
}
