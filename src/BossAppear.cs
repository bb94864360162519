using LitJson;
using UnityEngine;

public class BossAppear : MonoBehaviour {
	public System.Action OnComplete;
	public bool talkComplete;
	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	public void PlayAppearTalk()
	{
		JsonData data = ConfigManager.bossConfig [gameObject.name];

		
		// Control is given back only when the meeting talk ends.
		CutSceneScreen.instance.PlayTalking(data["meetTalk"], () => {
			talkComplete = true;
			CharController.instance.DecreaseLockControllerCount ();
		});
	}
}
