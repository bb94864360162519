/*
 * Lays out credits from the Config/credit JSON as stacked CreditItem rows and pauses the game
 * while they show. After a two-second grace period, Jump invokes OnComplete, restores the time
 * scale and removes the screen.
 */
using UnityEngine;
using LitJson;
using System;

public class Credit : MonoBehaviour {
	public GameObject itemPref;
	public Action OnComplete;
	/// <summary>
	/// Running downward offset for the next row, in local units.
	/// </summary>
	float heightCount = 30;
	float LINE_SPACING = 5;
	float DIALOG_SPACING = 30;
	float prepareTime = 2;

	// Use this for initialization
	void Start () {
	
		string text = ReadText.Read("Config/credit");
		JsonData data = JsonMapper.ToObject(text);
		InitItems(data);
		Time.timeScale = 0;
		Time.timeScale = 0;
	}

	void InitItems(JsonData data) {
		for (int i = 0; i < data.Count; i ++) {
			string key = data.GetKeyByIndex(i);
			if(key.Contains("title")) {
				GameObject item = Instantiate(itemPref);
				item.transform.parent = transform;
				item.transform.localScale = Vector3.one;
				CreditItem ci = item.GetComponent<CreditItem>();
				ci.lbTitle.gameObject.SetActive (true);
				ci.lbTitle.text = (string)data[key];
				ci.lbTitle.MakePixelPerfect ();
				// Titles sit an extra DIALOG_SPACING lower. With heightCount 30 and a 20-high
				// title, the title lands at y -60 and heightCount becomes 85 (30 + 20 + 30 + 5).
				item.transform.localPosition = Vector3.down * (heightCount + DIALOG_SPACING);
				Debug.Log(ci.lbTitle.text + " - " + item.transform.localPosition);
				// Keys that pass the second check get a full DIALOG_SPACING gap after the title
				// instead of LINE_SPACING.
				heightCount += ci.lbTitle.height + DIALOG_SPACING + (key.Contains("SyteTro") ? DIALOG_SPACING : LINE_SPACING);
				continue;
			}
			GameObject item1 = Instantiate(itemPref);
			item1.transform.parent = transform;
			item1.transform.localScale = Vector3.one;
			CreditItem ci1 = item1.GetComponent<CreditItem>();
			ci1.lbName.gameObject.SetActive (true);
			ci1.lbRole.gameObject.SetActive (true);
			ci1.lbName.text = (string)data[key]["name"];
			ci1.lbRole.text = (string)data[key]["role"];
			ci1.lbName.MakePixelPerfect ();
			ci1.lbRole.MakePixelPerfect ();
			item1.transform.localPosition = Vector3.down * heightCount;
			Debug.Log (ci1.lbName.text + " - " + item1.transform.localPosition);
			heightCount += ci1.lbName.height + LINE_SPACING;
		}
	}
	// Update is called once per frame
	void Update () {
		if(prepareTime > 0) {
			// RealTime is used because Time.deltaTime stays zero while timeScale is 0.
			prepareTime -= RealTime.deltaTime;
		} else {
			if(Input.GetButtonDown ("Jump")) {
				if(OnComplete != null)
					OnComplete();
				Time.timeScale = 1;
				Destroy(gameObject);
				Time.timeScale = 1;
			}
		}
	}
}
