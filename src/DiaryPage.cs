/*
 * Shows one diary page as a modal GUI panel. While it exists, it is the selected GUI object, the
 * game is paused with timeScale 0 and the camera dim effect is switched. Destroying it with the
 * Technique button or Escape undoes all three.
 */
using UnityEngine;
using LitJson;

public class DiaryPage : GUIObject
{
	public UILabel lbContent;
	public UILabel lbSignature;

	void Start ()
	{
		GUIManager.instance.selectedGUIObject = this;
		CameraController.instance.PlayDimEffect (false);
		Time.timeScale = 0;
	}

	public void ShowPageByData(JsonData pageData)
	{
		if (pageData != null)
		{
			lbContent.text = pageData["content"].ToString();
			lbSignature.text = pageData["owner"].ToString();
			// The signature is placed 50 units right of centre and half the content height plus 20
			// below it. For example, a content height of 100 gives (50, -70).
			lbSignature.transform.localPosition = Vector3.right * 50 + Vector3.down * (20 + lbContent.height / 2);
		}
		else
		{
			// With no page data, the signature is hidden and fixed text is shown instead.
			lbSignature.gameObject.SetActive(false);
			lbContent.text = "...Lên Lên Xuống Xuống Trái Phải Trái Phải B A...";
		}
		gameObject.SetActive (true);
	}

	void Update ()
	{

	}

	void OnDestroy ()
	{
		GUIManager.instance.selectedGUIObject = null;
		CameraController.instance.PlayDimEffect (true);
		Time.timeScale = 1;
	}

	public override bool OnKeyPressed ()
	{
		if (KeyManager.GetButtonDown("Technique") || Input.GetKeyDown(KeyCode.Escape))
		{
			Destroy(gameObject);
		}

		return true;
	}
}
