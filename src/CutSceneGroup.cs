/*
 * Plays a video cut scene over the game. Play fades in a black screen, stops game time, locks the
 * character controller and deactivates the sound objects. After fadeTime in real time, it loads
 * the cut scene prefab if none is present and starts the video. A real-time timer of the video's
 * configured length, a hotLock key press, or the close button then calls OnSkipBtnClick. That call
 * undoes the pause and runs OnComplete once. OnTweenFinish hides the group after the reverse fade
 * ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CutSceneGroup : MonoBehaviour
{
    /// <summary>
    /// Cleared after it is invoked, so each Play call completes at most once.
    /// </summary>
    public Action OnComplete;
    public UITexture texture;
    public UISprite blackScreen;
    public GameObject closeButton;
    /// <summary>
    /// Only the first skip request undoes the pause; later timer or key calls return early.
    /// </summary>
    bool playing = false;
    private string cutSceneId;

    public TweenAlpha tweenAlpha;
    void Start()
    {
    }

    /// <summary>
    /// Toggles every child object under the SoundManager instance.
    /// </summary>
    void SetGameAudioActive(bool active)
    {
        for (int i = 0; i < SoundManager.instance.transform.childCount; i++)
        {
            SoundManager.instance.transform.GetChild(i).gameObject.SetActive(active);
        }
        
    }
    
    public void Play(string cutSceneId, Action onComplete, float fadeTime)
    {
        // Removes the handler that the previous skip attached. Without this, the new forward fade
        // would deactivate the group as soon as it finished.
        EventDelegate.Remove(tweenAlpha.onFinished, OnTweenFinish);
        this.cutSceneId = cutSceneId;
        playing = true;
        // Time is stopped, so every delay here uses real time.
        Time.timeScale = 0;
        blackScreen.alpha = 0;
        TweenAlpha.Begin(blackScreen.gameObject, 1, fadeTime);
        OnComplete = onComplete;
        CharController.instance.IncreaseLockControllerCount();
        SetGameAudioActive(false);
        GameManager.instance.StartDelayRealtime(fadeTime, () =>
        {
            // The texture is destroyed on skip, so each new Play call loads the prefab again.
            if (texture == null)
            {
                GameObject cutScene = Resources.Load("GUI/CutScenes/" + cutSceneId) as GameObject;
                GameObject instance = Instantiate(cutScene) as GameObject;
                instance.transform.parent = transform;
                instance.transform.localScale = Vector3.one;
                instance.transform.localPosition = Vector3.zero;
                instance.SetActive(false);
                texture = instance.GetComponent<UITexture>();
            }
            PlayCutScene();
        });
    }
    public void Play(string cutSceneId, Action onComplete)
    {
        Play(cutSceneId, onComplete, 1);
    }

    void PlayCutScene()
    {
        if (texture != null)
        {
            texture.gameObject.SetActive(true);
            VideoCutScene videoPlayer = texture.gameObject.GetComponent<VideoCutScene>();
            videoPlayer.Play();
            // The timer is tagged with cutSceneId, so a timer left over from an earlier cut scene
            // fails the id check in OnSkipBtnClick.
            float duration = ConfigManager.GetVideoDuration(videoPlayer.movie.name);
            
            GameManager.instance.StartDelayRealtime(duration, OnSkipBtnClick, cutSceneId);
        }
    }

    void Update()
    {
        if (GUIManager.hotLock && Input.anyKeyDown)
        {
            OnSkipBtnClick(this.cutSceneId);
        }
        if (closeButton == null)
        {
            return;
        }
        if (closeButton.activeSelf)
        {
            // A null id skips whatever cut scene is currently playing.
            if (KeyManager.GetButtonDown("Jump") || KeyManager.GetButtonDown("Pause"))
            {
                OnSkipBtnClick(null);
            }
        }
        // This check runs after the skip check, so the press that reveals the close button does
        // not also skip in the same frame.
        if (playing && !closeButton.activeSelf && KeyManager.anyKeyDown)
        {
            closeButton.SetActive(true);
        }
    }
    public void OnSkipBtnClick(string id)
    {
        if (!playing)
        {
            return;
        }
        if (texture == null)
        {
            return;
        }
        if (id != null)
        {
            if (id != cutSceneId)
            {
                return;
            }
        }
        
        // If the fade tween is still running, the skip is ignored: time and audio stay off, and
        // playing stays true.
        var button = GetComponentInChildren<TweenAlpha>();
        if (button != null && button.enabled)
        {
            return;    
        }
        // Resumes time and audio and releases the controller lock taken in Play.
        Time.timeScale = 1;
        SetGameAudioActive(true);

        CharController.instance.DecreaseLockControllerCount();
        button.PlayReverse();
        // The handler is attached after the reverse fade starts, so the group is deactivated once
        // the fade-out ends.
        EventDelegate.Add(button.onFinished, OnTweenFinish);
        texture.gameObject.SetActive(false);
        closeButton.gameObject.SetActive(false);
        if (OnComplete != null)
        {
            OnComplete();
            OnComplete = null;
        }
        Destroy(texture.gameObject);
        // The cut scene object was destroyed on the line above, so its video can be freed here.
        Resources.UnloadUnusedAssets();
        playing = false;
    }

    void OnTweenFinish()
    {
        gameObject.SetActive(false);
    }
}
