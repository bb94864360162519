/*
 * Plays a 3D sound from the given paths once on Start, attaching GUI sounds to the sound manager's
 * effects group instead of this object.
 */
using UnityEngine;


public class PlaySoundOnAwake : MonoBehaviour {

	public string[] paths;
	public bool followTarget;
	public bool isGUISound;

	public bool canPlayDuplication = true;
	public float volumeMult = 1f;
	public float maxDistance = -1f;

	void Start(){
		if (isGUISound) {
			SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, paths, followTarget, canPlayDuplication, volumeMult, false, true, maxDistance, false);
		}else {
			SoundManager.Play3dSound(gameObject, paths, followTarget, canPlayDuplication, volumeMult, false, true, maxDistance, false);
		}
	}

	void Update(){

	}

}
