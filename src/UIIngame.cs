/*
 * Drives the in-game HUD through a static instance: room name, level, panel toggles, world-to-GUI
 * positions and an animated gold counter. UpdateGold shows the change in the floating
 * goldLabelPlus and starts a half-second delay. Update counts it down and then calls
 * playAnimUpdateGold, which releases that label, clones a fresh one and tweens goldLabel toward
 * the stored gold. UpdateExtraGold skips the delay and spawns its own label.
 */
using UnityEngine;

public class UIIngame : MonoBehaviour {
	public Camera guiCamera;

	public Transform mapIconContainer;
	public GameObject mapIconObj;

	public static UIIngame instance = null;

	public Transform bottomRight;
	public Transform bottomLeft;
	public Transform bottom;

	public GameObject upgradeTree;
	public GameObject miniMap;

	public UILabel goldLabel;
	public UILabel goldLabelPlus;
	public UILabel levelLabel;
	public UILabel roomNameText;
	Color plusColor;
	Color minusColor;
	public Color defaultColor;

	public Transform goldGroup;
	public Transform healthGroup;

	public UILabel musicNameLabel;

	public Vector2 StartScreenSize;

	public CharBagUI charBag;
	public UILabel manaText;
	public GameObject navMapControllerGroup;
	public GameObject navMapKeyBoardGroup;
	int displayedGold;
	int actualGold;
	int extraGold;
	public GameObject goldLabelPlusPrefab;
	float goldUpdateDelayMax = .5f;
	float goldUpdateDelay = -1;
	void Start () {
		// instance is set here, so it is null until this Start has run.
		instance = this;
		defaultColor = goldLabel.color;
		plusColor = goldLabelPlus.color;
		minusColor = Color.red;
		StartScreenSize = new Vector2(Screen.width,Screen.height);
	}

	public void ShowRoomName(){
		// In level-editor mode the label keeps whatever text it already has.
		if(GameManager.instance.levelEditor == false) {
			roomNameText.text = ConfigManager.GetDisplayRoomName(Room.instance.roomData.name).ToUpper();
		}
		TweenAlpha tw = roomNameText.GetComponent<TweenAlpha>();
		tw.ResetToBeginning();
		tw.PlayForward();
		roomNameText.gameObject.SetActive(true);
	}

	public void HideRoomName(){
		roomNameText.gameObject.SetActive(false);
	}

	public void OnUpgradeButtonClick(){
		upgradeTree.gameObject.SetActive(!upgradeTree.gameObject.activeSelf);
	}
	public void OnMiniMapeButtonClick(){
		miniMap.gameObject.SetActive(!miniMap.gameObject.activeSelf);
	}

	// Update is called once per frame
	void Update () {
		// A negative delay means no gold update is pending. Each UpdateGold call with a nonzero
		// change resets the delay to 0.5, so rapid pickups collapse into one animation toward the
		// latest total.
		if(goldUpdateDelay > 0) {
			goldUpdateDelay -= RealTime.deltaTime;

			if(goldUpdateDelay <= 0) {
				if(extraGold!=0 || (goldLabelPlus != null && goldLabelPlus.enabled)) {
					playAnimUpdateGold(actualGold);
					extraGold = 0;
				}
				goldUpdateDelay = -1;
			}
		}
	}

	public void playAnimUpdateGold(int targetGold){
		// The current floating label is handed to UpAndGone and a fresh clone takes its place, so
		// the next change writes into a new label rather than the one just released.
		goldLabelPlus.GetComponent<UpAndGone>().enabled = true;
		createGoldLabelPlus();

		// The count takes 0.4 s (0.8 of the delay) and runs from the number shown to targetGold;
		// rewinding before PlayForward restarts it from from.
		goldLabel.GetComponent<TweenNumericText>().duration = goldUpdateDelayMax*.8f;
		goldLabel.GetComponent<TweenNumericText>().from = float.Parse(goldLabel.text);
		goldLabel.GetComponent<TweenNumericText>().to = targetGold;
		goldLabel.GetComponent<TweenNumericText>().ignoreTimeScale = true;
		goldLabel.GetComponent<TweenNumericText>().ResetToBeginning();
		goldLabel.GetComponent<TweenNumericText>().enabled = true;
		goldLabel.GetComponent<TweenNumericText>().PlayForward();
		
	}
	public void UpdateLevel(){
		levelLabel.text = "" + GameData.instance.GetTotalLevel();
	}
	public void createGoldLabelPlus(){
		GameObject newEffect = (GameObject)Instantiate(goldLabelPlusPrefab);
		newEffect.transform.parent = goldLabelPlus.transform.parent;
		newEffect.transform.localScale = new Vector3(1f, 1f, 1f);
		newEffect.transform.localPosition = goldLabelPlus.transform.localPosition;
		goldLabelPlus = newEffect.GetComponent<UILabel>();
	}
	public void UpdateGold(int extraGold){
		displayedGold = int.Parse(goldLabel.text);
		actualGold = GameData.instance.GetGold();
		this.extraGold = extraGold;
		// A zero change shows no label and schedules nothing; only the upgrade flag is refreshed.
		if (extraGold>0) {
			goldLabelPlus.color = plusColor;
			goldLabelPlus.text = extraGold.ToString();
			goldUpdateDelay = goldUpdateDelayMax;
		}
		if (extraGold<0) {
			goldLabelPlus.color = minusColor;
			goldLabelPlus.text = extraGold.ToString();
			goldUpdateDelay = goldUpdateDelayMax;
		}
		GameManager.instance.isUpgradeAvailable = GameManager.instance.CheckUpgradeAvailable();
	}

	public void UpdateGold() {
		displayedGold = int.Parse(goldLabel.text);
		actualGold = GameData.instance.GetGold();
		extraGold = actualGold - displayedGold;
		UpdateGold(extraGold);
	}

	/// <summary>
	/// Unlike UpdateGold, this does not replace goldLabelPlus. It adds a '+' for gains and starts
	/// the 0.5 s count at once from the shown number, without reading GameData.
	/// </summary>
	public void UpdateExtraGold(int extraGold){
		GameObject newEffect = (GameObject)Instantiate(goldLabelPlusPrefab);
		newEffect.transform.parent = goldLabelPlus.transform.parent;
		newEffect.transform.localScale = new Vector3(1f, 1f, 1f);
		newEffect.transform.localPosition = goldLabelPlus.transform.localPosition;

		UILabel tempGoldLabelExtra = newEffect.GetComponent<UILabel>();
		if (extraGold>0) {
			tempGoldLabelExtra.color = plusColor;
			tempGoldLabelExtra.text = "+"+extraGold.ToString();
		}
		if (extraGold<0) {
			tempGoldLabelExtra.color = minusColor;
			tempGoldLabelExtra.text = extraGold.ToString();
		}

		newEffect.GetComponent<UpAndGone>().enabled=true;

		TweenNumericText twt = goldLabel.GetComponent<TweenNumericText>();
		twt.from = int.Parse(goldLabel.text);
		twt.to = twt.from+extraGold;
		twt.ResetToBeginning();
		twt.duration = goldUpdateDelayMax;
		twt.PlayForward();
	}

	public static Vector3 GetNGUIPosFromWorldPos(Vector3 worldPos){
		// pos is a Vector2, so the viewport depth is dropped and the GUI camera converts at z 0,
		// placing the result at the same screen fraction as the world point.
		Vector2 pos = Camera.main.WorldToViewportPoint(worldPos);
		pos.x = 0.5f + (pos.x-0.5f);
		pos.y = 0.5f + (pos.y-0.5f);
		Vector3 nguiWorldPos = instance.guiCamera.ViewportToWorldPoint(pos);

		return nguiWorldPos;
	}
}
