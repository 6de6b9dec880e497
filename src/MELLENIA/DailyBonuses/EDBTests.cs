/*
 * A MonoBehaviour in the daily bonus namespace whose OnGUI callback draws nothing each frame.
 */
using MELLENIA.GUI;
using UnityEngine;
using MELLENIA.PlayerProfile;
using MELLENIA.BackendConnection;
using MELLENIA.Utils;

namespace MELLENIA.DailyBonuses
{
    public class EDBTests : MonoBehaviour
    {
        string text;

        bool _inited = false;

        public void OnGUI()
        {
        }
    }
}
