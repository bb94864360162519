/*
 * Hides this UI element while the camera's dim effect plays, and restores the alpha it had at
 * Start when the effect is reversed.
 */
using UnityEngine;

public class SpriteDimFX : MonoBehaviour {
    UIRect uiRect;
    private float defAlpha;
	// Use this for initialization
	void Start () {
        uiRect = GetComponent<UIRect>();
        defAlpha = uiRect.alpha;
        // Needs CameraController.instance to exist by Start; OnDestroy removes the handler again.
        CameraController.instance.onPlayDimEffect += onPlayDimFX;

    }

    void onPlayDimFX(bool isReversed)
    {
        if (!isReversed) //strectch mode
        {
            uiRect.alpha = 0;
        }
        else
        {
            uiRect.alpha = defAlpha;
        }
    }
    public void OnDestroy()
    {
        if (CameraController.instance.onPlayDimEffect != null)
        {
            CameraController.instance.onPlayDimEffect -= onPlayDimFX;
        }
    }

    // Update is called once per frame
    void Update () {
	
	}
}
