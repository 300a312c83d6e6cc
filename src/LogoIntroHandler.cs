/*
 * Plays two logo videos in turn while the Treatment scene loads in the background, then lets the
 * scene activate. Loading starts once the first video is prepared, and activation is held back
 * until both videos finish. Pressing Escape, passing twenty seconds, or an exception in the video
 * coroutine all lead to StopAndSkipVideoIntro. That method stops every coroutine, hides the
 * videos, and then shows either the sprite logos with a new load or the loading bar for the load
 * already under way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class LogoIntroHandler : MonoBehaviour
{
    public VideoPlayer theSolraRix;
    public VideoPlayer pelteVex;
    public GameObject loadingBar;
    public Image progressBar;
    public CanvasGroup canvasGroup;
    public GameObject spriteLogos;
    AsyncOperation asyncLoadingOperation;

    float timeOfSceneLoad;

    void Start()
    {
        timeOfSceneLoad = Time.time;

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        // HandleVideoException ignores a null exception, so only a real exception skips the intro.
        this.StartThrowingCoroutine(ShowVideoIntroAndLoadGame(), HandleVideoException);
    }

    bool escPressed;
    private void Update()
    {
        // The twenty-second timeout also forces the skip if the videos stall, and escPressed makes
        // the skip happen only once.
        if (Input.GetKeyDown(KeyCode.Escape) || Time.time - timeOfSceneLoad > 20)
        {
            if (!escPressed)
            {
                StopAndSkipVideoIntro();
                escPressed = true;
            }
        }
    }

    IEnumerator ShowSpriteIntro()
    {
        Debug.Log("Showing Sprite Intro");
        yield return null;

        yield return new WaitForSeconds(0.1f);
        this.Tween(p => canvasGroup.alpha = p, 1);
        spriteLogos.SetActive(true);
        loadingBar.SetActive(true);
        yield return null;

        if (asyncLoadingOperation == null)
        {
            asyncLoadingOperation = SceneManager.LoadSceneAsync("Treatment");
        }

        asyncLoadingOperation.allowSceneActivation = true;
        // Loops until the scene switch unloads this scene and this object with it.
        while (true)
        {
            // Load progress reaches 0.9 when loading ends, so adding 0.1 lets the bar fill
            // completely.
            progressBar.fillAmount = asyncLoadingOperation.progress + 0.1f;
            yield return null;
        }
    }

    void HandleVideoException(System.Exception exeption)
    {
        if (exeption == null)
            return;

        StopAndSkipVideoIntro();
    }

    void StopAndSkipVideoIntro()
    {
        // Stops the video coroutine and any loader already running, so two loading coroutines
        // never run at once.
        StopAllCoroutines();
        theSolraRix.gameObject.SetActive(false);
        pelteVex.gameObject.SetActive(false);

        if (asyncLoadingOperation == null)
        {
            StartCoroutine(ShowSpriteIntro());
        }

        else
        {
            StartCoroutine(DoLoadingWithLoadingBar());
        }
    }

    IEnumerator DoLoadingWithLoadingBar()
    {
        // The bar is shown only when loading is less than 0.8 done; otherwise the scene is allowed
        // to activate at once, with no bar.
        if (asyncLoadingOperation.progress < 0.8f)
        {
            loadingBar.SetActive(true);
            yield return null;
            asyncLoadingOperation.allowSceneActivation = true;
            while (true)
            {
                progressBar.fillAmount = asyncLoadingOperation.progress + 0.1f;
                yield return null;
            }
        }
        else
        {
            asyncLoadingOperation.allowSceneActivation = true;
        }
    }

    IEnumerator ShowVideoIntroAndLoadGame()
    {
        Debug.Log("Showing Video Intro");
        yield return null;
        theSolraRix.gameObject.SetActive(true);
        theSolraRix.Play();
        yield return new WaitUntil(() => theSolraRix.isPrepared);
        yield return new WaitForSeconds(0.1f);

        asyncLoadingOperation = SceneManager.LoadSceneAsync("Treatment");
        asyncLoadingOperation.allowSceneActivation = false; // Wait until video is done to activate scene

        // Waits for the first video to end, then starts the second one after half a second.
        yield return new WaitWhile(() => theSolraRix.isPlaying);
        yield return new WaitForSeconds(0.5f);
        theSolraRix.gameObject.SetActive(false);
        pelteVex.gameObject.SetActive(true);
        pelteVex.Play();
        yield return new WaitUntil(() => pelteVex.isPrepared);
        yield return new WaitWhile(() => pelteVex.isPlaying);
        pelteVex.gameObject.SetActive(false);

        StartCoroutine(DoLoadingWithLoadingBar());
    }
}
