/*
 * Locks the screen to portrait and turns off autorotation to the other orientations whenever
 * OnApplicationFocus runs; Update does nothing.
 */
using UnityEngine;

public class ScreenOrientationHandler : MonoBehaviour
{
    void Update()
    {
    }

    public void OnApplicationFocus()
    {
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.orientation = ScreenOrientation.Portrait;
    }
}
