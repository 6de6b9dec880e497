/*
 * Handles energy changes and energy pack purchases as a singleton, keeping no state of its own and
 * passing everything to PlayerProfile.Instance. A purchase compares the player's coins with the
 * price from AppConstants. If the coins are enough it reduces them and adds the energy; if not, it
 * returns false and changes nothing.
 */
using System;
using MELLENIA.Callbacks;
using MELLENIA.Constants;
using MELLENIA.Utils;

namespace MELLENIA.PlayerProfile
{
    public class EnergyController : MELLENIA.Utils.Singleton<EnergyController>
    {
        private SimpleCallback _onVideoReward;

        public DateTime EnergyRestoreStamp { get { return PlayerProfile.Instance.EnergyRestoreStamp; } }

        /// <summary>
        /// Drops the singleton, so the next access to Instance builds a new one.
        /// PlayerProfile.ResetProfile calls this.
        /// </summary>
        public void ResetInstance()
        {
            MELLENIA.Utils.Singleton<EnergyController>.DropInstance();
        }

        public bool TryToBuyLittlePack()
        {
            return TryToBuyEnergy(AppConstants.Instance.LittleEnergyPrice, AppConstants.Instance.LittleEnergyCount);
        }

        public bool TryToBuyLargePack()
        {
            return TryToBuyEnergy(AppConstants.Instance.LargeEnergyPrice, AppConstants.Instance.LargeEnergyCount);
        }
        

        /// <summary>
        /// Coins equal to the price are enough: 50 coins buy a 50-coin pack and leave 0.
        /// </summary>
        private bool TryToBuyEnergy(int price, int amount)
        {
            if (PlayerProfile.Instance.Coins < price)
            {
                return false;
            }
            

            PlayerProfile.Instance.ReduceCoins(price);
            PlayerProfile.Instance.AdjustEnergy(amount);

            return true;
        }
    
        public void ReduceEnergy(int delta)
        {
            PlayerProfile.Instance.ReduceEnergy(delta);
        }

        public void AdjustEnergy(int delta)
        {
            PlayerProfile.Instance.AdjustEnergy(delta);
        }
    }
}
