/*
 * Produces a pixelation transition. ReDo shows a black screen and steps this camera and the listed
 * other cameras down to ever smaller viewports. UnDo steps them back to full size, then disables
 * this component and hides the black screen. After each render the small viewport is copied into a
 * texture, and OnGUI stretches it over the full screen with the chosen filter mode, so the low
 * resolution shows as blocks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraScreenGrab : MonoBehaviour {
	public FilterMode filterMode;
	public Camera[] otherCameras;

	private Material mat;
	private Texture2D tex;

    public int pixelSize = 4;
    int crPixelSize = 1;
    public float fxDuration;

    public GameObject blackScreen;

	// Use this for initialization
	void Start () {
	}

    //Apply Pixel FX
    void ApplyPixelFX(int pxSize)
    {
        crPixelSize = pxSize;
        // Example: a 1920 by 1080 screen at size 4 renders into a 480 by 270 rect.
        GetComponent<Camera>().pixelRect = new Rect(0, 0, Screen.width/pxSize, Screen.height/pxSize);
        for (int i = 0; i < otherCameras.Length; i++)
        {
            otherCameras[i].pixelRect = new Rect(0, 0, Screen.width / pxSize, Screen.height / pxSize);
        }
    }

    //Undo effect
    public void UnDo()
    {
        StartCoroutine(DisablePixelFX());
    }

    //Redo effect
    public void ReDo()
    {
        StartCoroutine(EnablePixelFX());
    }

    IEnumerator EnablePixelFX()
    {
        blackScreen.SetActive(true);

        // Starts from the current size, so a ReDo after a partial UnDo continues from there. Each
        // step waits fxDuration / pixelSize.
        for (int i = crPixelSize; i < pixelSize + 1; i++)
        {
            ApplyPixelFX(i);
            yield return new WaitForSeconds(fxDuration/ pixelSize);
        }
    }

    IEnumerator DisablePixelFX()
    {
        // Steps back down to size 1, which is full resolution, before switching the component off.
        for (int i = crPixelSize; i > 0; i--)
        {
            ApplyPixelFX(i);
            yield return new WaitForSeconds(fxDuration / pixelSize);
        }
        this.enabled = false;

        blackScreen.SetActive(false);
    }


    void OnGUI()
	{
        if (Event.current.type.Equals(EventType.Repaint))
        {
            Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), tex);
        }
	}
	void OnPostRender(){
		if(!mat){
			// The inline shader writes only the alpha channel, setting it to 1 over a full-screen
			// quad, so the grabbed texture is opaque.
			mat = new Material(
				"Shader \"Hidden/SetAlpha\" {" +
				"SubShader {" +
				"	Pass {" +
				"		ZTest Always Cull Off ZWrite Off" +
				"		ColorMask A" +
				"		Color (1,1,1,1)" +
				"	}" +
				"}}");
		}
		GL.PushMatrix();
		GL.LoadOrtho();
		for(int i = 0; i < mat.passCount; i++){
			mat.SetPass(i);
			GL.Begin(GL.QUADS);
			GL.Vertex3(0,0,0.1f);
			GL.Vertex3(1,0,0.1f);
			GL.Vertex3(1,1,0.1f);
			GL.Vertex3(0,1,0.1f);
			GL.End();
		}
		GL.PopMatrix();
		// The previous texture is destroyed before a new one is made each frame, so only one
		// grabbed texture exists at a time.
		DestroyImmediate(tex);
		tex = new Texture2D(Mathf.FloorToInt(GetComponent<Camera>().pixelWidth), Mathf.FloorToInt(GetComponent<Camera>().pixelHeight));
		tex.filterMode = filterMode;
		tex.ReadPixels(new Rect(0,0,GetComponent<Camera>().pixelWidth,GetComponent<Camera>().pixelHeight),0,0);
		tex.Apply();
	}

	// Update is called once per frame
	void Update () {
	
	}
}
