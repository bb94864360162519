/*
 * Plays a timer warning sound once, on the first frame the clock label reads below five.
 */
using UnityEngine;

// Clock Management
public class ChallengeClock : MonoBehaviour {

	public UILabel clockLabel;
    private bool isWarned = false;

	void Start () {}
	
	public void SetStatus(){}

	void Update () {
        if(!isWarned){
        	// The label must hold a number; float.Parse throws on any other text.
        	float time = float.Parse(clockLabel.text);
            if (time < 5) {
                Debug.Log("warning");
                SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/timer_warning");
                isWarned = true;
            }    
        }        
	}
}
