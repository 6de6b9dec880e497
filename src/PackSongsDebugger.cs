/*
 * Checked once per frame: pressing D while the GUI shows the Home screen navigates to the
 * TestPackSongs screen.
 */
using MELLENIA.GUI;
using GameSparks.Core;
using UnityEngine;

public class PackSongsDebugger : MonoBehaviour
{

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.D))
        {
            if(GUISystem.Instance.CurrentScreenId == "Home")
                GUISystem.Instance.Navigate("TestPackSongs", null, false, false);
        }
    }
}
