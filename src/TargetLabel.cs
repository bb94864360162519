/*
 * One goal row on a quest board, with its text, check toggle, icon and particle; the check sprite
 * is visible only while the toggle is on.
 */
using UnityEngine;

public class TargetLabel : MonoBehaviour {
    public UILabel targetText;
    public UIToggle targetToggle;
    public UISprite exclamIcon;
    public bool isNew;
    public bool isCompleted;
    public GameObject particlePref;
    public UISprite checkSprite;
    // Use this for initialization
    void Start () {
        EventDelegate.Add(targetToggle.onChange, onToggleChange);
        targetToggle.value = false;
	}

    void onToggleChange()
    {
        checkSprite.alpha = targetToggle.value == true ? 1:0;
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
