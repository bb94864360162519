/*
 * Scrolls the main texture with the camera. Start measures the screen's world width and height,
 * and Update maps the camera's offset from this object to a texture offset; e.g. a camera 5 units
 * to the right with a width of 10 gives x = 0.5.
 */
using UnityEngine;

public class WindowConfig : MonoBehaviour {
	Vector3 leftBottom;
	Vector3 rightTop;
	float screenWidth;
	float screenHeight;
	public float speedRateX = 1f;
	public float speedRateY = 0.2f;
	void Start () {
		leftBottom = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
		rightTop = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));		
		screenWidth = rightTop.x - leftBottom.x;
		screenHeight = rightTop.y - leftBottom.y;
	}
	
	void Update () {
		float x = Camera.main.transform.position.x - transform.position.x;
		float y = Camera.main.transform.position.y - transform.position.y;
		x = x/(screenWidth/2)*0.5f*speedRateX;
		y = -y/screenHeight*0.5f*speedRateY;
		GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(x,y));
	}
}
