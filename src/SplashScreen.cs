/*
 * Shows a studio video and then a logo while it loads the "new GUI" scene in the background, and
 * switches to that scene at the end. Start finds the scene objects by name, hides them, and starts
 * one coroutine that drives the whole timeline. Scene activation is held back until the loading
 * overlay has faded in, which takes about 17.5 seconds from start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using DG.Tweening;

public class SplashScreen : MonoBehaviour
{
    private VideoPlayer galreNixVideo;
    private CanvasGroup galreNixCG;
    private Image belbevioImage;
    private GameObject RenderTex;
    private GameObject SpoofedLoading;

    void Awake()
    {
    }

    void Start()
    {
        // Stops the device screen from dimming during the long splash sequence.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        GameObject GO_galreNixVideo = GameObject.Find("GalreNixVideo");
        galreNixVideo = GO_galreNixVideo.GetComponent<VideoPlayer>();
        galreNixCG = GO_galreNixVideo.GetComponent<CanvasGroup>();
        galreNixCG.alpha = 1;


        RenderTex = GameObject.Find("RenderTexComponent");

        GameObject OBJ_Image = GameObject.Find("BelbevioImage");
        belbevioImage = OBJ_Image.GetComponent<Image>();


        SpoofedLoading = GameObject.Find("SpoofLoading");
        SpoofedLoading.GetComponent<CanvasGroup>().alpha = 0;


        // Hidden here so the coroutine can reveal them in order.
        galreNixVideo.gameObject.SetActive(false);
        belbevioImage.gameObject.SetActive(false);

        StartCoroutine(SplashScreenRoutine());
    }

    IEnumerator SplashScreenRoutine()
    {
        Debug.LogWarning("Begin loading 'new GUI' scene");

        AsyncOperation asyncSceneLoad = SceneManager.LoadSceneAsync("new GUI");
        // Loading continues in the background, but the scene will not switch until this flag is
        // set true.
        asyncSceneLoad.allowSceneActivation = false;

        Debug.LogWarning("Turn on GalreNix video");
        galreNixVideo.gameObject.SetActive(true);

        Debug.LogWarning("Play GalreNix video");
        galreNixVideo.playbackSpeed = 1;

        yield return new WaitForSeconds(4);

        // A playback speed of zero freezes the video on its current frame for the next four
        // seconds.
        galreNixVideo.playbackSpeed = 0;

        yield return new WaitForSeconds(4);

        RenderTex.GetComponent<RawImage>().DOFade(0, 0.2f);
        yield return new WaitForSeconds(0.5f);

        galreNixCG.DOFade(0, 1);
        yield return new WaitForSeconds(1);

        Debug.LogWarning("Turn off GalreNix video");
        galreNixVideo.gameObject.SetActive(false);

        yield return new WaitForSeconds(1);

        Color fadeColour = Color.white;
        fadeColour.a = 0;
        belbevioImage.color = fadeColour;

        Debug.LogWarning("Fade in Belbevio Logo");
        belbevioImage.gameObject.SetActive(true);
        while (true)
        {
            yield return new WaitForEndOfFrame();

            // Adds deltaTime to alpha each frame, so the fade-in takes about one second.
            fadeColour.a = Mathf.Clamp01(fadeColour.a + Time.deltaTime);
            belbevioImage.color = fadeColour;

            if (fadeColour.a >= 1)
                break;
        }

        // Holds the fully visible logo for four seconds before fading it out.
        yield return new WaitForSeconds(4);

        Debug.LogWarning("Fade out Belbevio Logo");
        while (true)
        {
            yield return new WaitForEndOfFrame();

            fadeColour.a = Mathf.Clamp01(fadeColour.a - Time.deltaTime);
            belbevioImage.color = fadeColour;

            if (fadeColour.a <= 0)
                break;
        }

        Debug.LogWarning("Turn off Belbevio Logo");
        belbevioImage.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.5f);

        SpoofedLoading.GetComponent<CanvasGroup>().DOFade(1, 0.5f);

        yield return new WaitForSeconds(0.5f);

        Debug.LogWarning("Allow 'new GUI' scene to load");
        // Switches to the new scene once loading has finished, possibly right away if it is
        // already done.
        asyncSceneLoad.allowSceneActivation = true;
    }
}
