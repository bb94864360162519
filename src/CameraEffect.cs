/*
 * On start, renders the effect camera into a new screen-sized RenderTexture and hands that texture
 * to every GrayscaleEffect on the main camera as its mask. The texture keeps the screen size from
 * that moment.
 */
using UnityEngine;

public class CameraEffect : MonoBehaviour {
    public Camera mainCam;
    public Camera effectCam;

    public RenderTexture tempRT;

    // Use this for initialization
    void Start () {
        SetTextureMask();
    }
        

    void FixedUpdate()
    {
    }

    // Update is called once per frame
    void Update () {
        
    }

    public void SetTextureMask()
    {
        tempRT = new RenderTexture(Screen.width, Screen.height, 24);
        tempRT.antiAliasing = 1;
        tempRT.width = Screen.width;
        tempRT.height = Screen.height;

        effectCam.targetTexture = tempRT;

        GrayscaleEffect[] grayScaleEffect = mainCam.GetComponents<GrayscaleEffect>();
        foreach (GrayscaleEffect effect in grayScaleEffect)
        {
            effect.textureMask = tempRT;
        }
    }
}
