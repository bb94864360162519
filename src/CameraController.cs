/*
 * Drives the main camera. Each frame it eases position and orthographic size toward either a fixed
 * start-menu view or a point offset from the player, unless lockTargetCam freezes the targets, and
 * it keeps a foreground camera's size at a set percentage. It also provides screen effects: a dim
 * effect that tweens blur, tint and a menu background together, camera shake handed to
 * CameraShake, and a pixel-swap transition that runs a callback partway through. In Start, config
 * values replace the inspector defaults.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour
{
    public Vector3 startMenuCamPos = new Vector3(51, 14, -40);
    public float startMenuCamSize = 18f;
    
    public float oriCamSize = 9f;
    public float foregroundCamSizePercent = 85;
    
    public Camera foregroundCam;

    public Vector3 deltaPosFromTaget = Vector3.zero;
    public Vector3 targetCamPos = Vector3.zero;
    public Transform target;

    float camMoveSpeed = 7f;
    float minCamPosDistance = 0.01f;
    
    public static CameraController instance;
    public float deltaY = 0;
    public Camera cam;
    public DepthOfFieldScatter depth;
    
    public TintColorEffect tintColor;
    bool playingBlur = false;
    float duration = 0;
    float from;
    float to;

	float blurTime = 0;

    System.Action OnBlurFinish;

    public TweenBlurCam tweenBlurCam;
    public TweenTintColorEffect tweenTintColor;
    public GrayscaleEffect grsFX;

    public float targetCamSize = 7;

    public TweenPosition twnPos;

    public bool isOnStartMenu = false;
    public bool lockTargetCam = false;

    public delegate void OnPlayDimEffect(bool isReversed);
    public OnPlayDimEffect onPlayDimEffect;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        startMenuCamSize = ConfigManager.cameraConfig["startMenuCamSize"].ToFloat();
        oriCamSize = ConfigManager.cameraConfig["oriCamSize"].ToFloat();
        foregroundCamSizePercent = ConfigManager.cameraConfig["foregroundCamSizePercent"].ToFloat();
        cam = GetComponent<Camera>();
        SetBlurEffect(10);
        // Falls back to a child named "Foreground Camera" when none was assigned in the inspector.
        if (foregroundCam == null)
        {
            foregroundCam = transform.Find("Foreground Camera").GetComponent<Camera>();
        }
    }

    void Update()
    {

        // When locked, targetCamPos and targetCamSize keep whatever was last written, so other
        // code can aim the camera by setting them directly.
        if (!lockTargetCam)
        {
            if (isOnStartMenu)
            {
                targetCamPos = startMenuCamPos;
                targetCamSize = startMenuCamSize;
            }
            else
            {
                targetCamPos = getPlayerCamPos();
                targetCamSize = oriCamSize;
            }
        }

        // Keeps the camera's own depth, so the lerp moves it only in x and y.
        targetCamPos.z = transform.position.z;
        // Eases toward the target using unscaled RealTime, so the camera still moves while game
        // time is paused, and any nonzero deltaY slows the follow to a tenth. Example: speed 7 at
        // 60 fps closes about 7/60, roughly 12%, of the remaining gap per frame, or 1.2% while
        // deltaY is set.
        transform.position = Vector3.Lerp(transform.position, targetCamPos, camMoveSpeed * (deltaY != 0 ? 0.1f : 1) * RealTime.deltaTime);

        //zoom camera
        float maxCamSizeDistance = Mathf.Abs(cam.orthographicSize - targetCamSize);
        // The lerp never quite reaches the target, so once the size is within 0.01 it snaps
        // exactly. The second test avoids rewriting a size that is already equal.
        if (maxCamSizeDistance > 0.01f)
        {
            cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, targetCamSize, camMoveSpeed * (deltaY != 0 ? 0.1f : 1) * RealTime.deltaTime);
        }
        else if (maxCamSizeDistance != 0)
        {
            cam.orthographicSize = targetCamSize;
        }

        //update foreground
        float foreCamSize = cam.orthographicSize * (foregroundCamSizePercent / 100);

        if (foregroundCam.orthographicSize != foreCamSize)
        {
            foregroundCam.orthographicSize = cam.orthographicSize * (foregroundCamSizePercent / 100);
        }
    }

    public void goToPlayerInstantly()
    {
        Vector3 newCamPos = getPlayerCamPos();
        transform.position = newCamPos;
    }

    /// <summary>
    /// Returns Vector3.zero until the character, the map and its start room all exist, so before
    /// then the camera heads toward the origin in x and y.
    /// </summary>
    public Vector3 getPlayerCamPos()
    {
        if (Character.instance == null || Map.instance == null || Map.instance.startRoom == null)
		{
			return Vector3.zero;
		}

		Vector3 newPlayerPosition = Character.instance.transform.position + deltaPosFromTaget + Vector3.up * deltaY;
		return newPlayerPosition;
    }


    public void SetBlurEffect(float apec)
    {
        depth.aperture = apec;
    }

    /* FX Effect() */

    //Dim effect
    public void PlayDimEffect(bool isReversed = false)
    {
        // Listeners are notified even when there is no depth effect and the rest of the method is
        // skipped.
        if (instance.onPlayDimEffect != null)
        {
            instance.onPlayDimEffect(isReversed);
        }

        if (depth == null)
        {
            return;
        }

        depth.enabled = true;
        tintColor.enabled = true;
        tweenBlurCam.enabled = true;
        tweenTintColor.enabled = true;

        // Matches the menu background fade to the blur tween's duration so both finish together.
        GUIManager.instance.twnAlpha_listMenuBackground.duration = tweenBlurCam.duration;

        if (!isReversed)
        {
            tweenBlurCam.PlayForward();
            tweenTintColor.PlayForward();

            GUIManager.instance.twnAlpha_listMenuBackground.PlayForward();
        }
        else
        {
            tweenBlurCam.PlayReverse();
            tweenTintColor.PlayReverse();

            GUIManager.instance.twnAlpha_listMenuBackground.PlayReverse();
        }
    }

    /// <summary>
    /// Jumps straight to the dim effect's end state without animating. Forward uses the tweens'
    /// "to" values and reversed uses their "from" values, and the tweens are then disabled so they
    /// do not overwrite them.
    /// </summary>
    public void SetDimEffect(bool isReversed = false)
    {
        depth.enabled = true;
        tintColor.enabled = true;

        if (!isReversed) 
        {
            depth.aperture = tweenBlurCam.to;
            tintColor.color = tweenTintColor.to;
        } 
        else 
        {
            depth.aperture = tweenBlurCam.from;
            tintColor.color = tweenTintColor.from;
        }

        tweenBlurCam.enabled = false;
        tweenTintColor.enabled = false;
    }

    /// <summary>
    /// Tween finish callback: turns off the depth effect once blur is back at 0 or below, and the
    /// tint once its tween value is at least 1.
    /// </summary>
    public void OnTweenBlurFinish()
    {
        if (tweenBlurCam.value <= 0)
        {
            depth.enabled = false;
        }

        if (tweenTintColor.value >= 1)
        {
            tintColor.enabled = false;
        }
    }

    public void OnTweenColorFinish()
    {
        // Disables the tint only when the finishing tween ran in reverse, as it does after
        // PlayDimEffect(true).
        if (UITweener.current.direction == AnimationOrTween.Direction.Reverse)
        {
            tintColor.enabled = false;
        }
    }



    //Shake effect
    public void Shake(float duration = 0.5f, float shakeAmount = 0.7f, float decreaseFactor = 1)
    {
        // Shakes are skipped when no GameManager exists or its camera shake option is off.
        if (GameManager.instance == null || !GameManager.instance.useCamShake)
        {
            return;
        }

        // Needs a CameraShake component on the same object.
        gameObject.GetComponent<CameraShake>().Shake(duration, shakeAmount, decreaseFactor);
    }

    public void StopShake()
    {
        gameObject.GetComponent<CameraShake>().StopShake();
    }

	public void PlayPixelSwapFX(float time, System.Action fxAction)
	{
		StartCoroutine(PixelSwapFX(time, fxAction));
	}

    /// <summary>
    /// The grab effect's duration is set so the pixelation ramps up within a little less than half
    /// the wait: for time 1.4 it is 0.5 * 1.4 - 0.2 = 0.5 s. The callback runs after the full wait,
    /// and then the pixelation steps back down.
    /// </summary>
    IEnumerator PixelSwapFX(float time, System.Action fxAction)
	{
        foregroundCam.GetComponent<CameraScreenGrab>().enabled = true;
        foregroundCam.GetComponent<CameraScreenGrab>().ReDo();
        foregroundCam.GetComponent<CameraScreenGrab>().fxDuration = 0.5f * time - 0.2f;
		yield return new WaitForSeconds(time);

        if (fxAction != null)
		{
			fxAction();
		}

        foregroundCam.GetComponent<CameraScreenGrab>().UnDo();
	}
}
