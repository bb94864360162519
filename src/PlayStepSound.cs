/*
 * Plays a step sound and spawns a damaging explosion when a walking object dips to minY, then
 * waits until it rises above maxY before it can trigger again, so each step fires once.
 */
using UnityEngine;


public class PlayStepSound : MonoBehaviour {
	
	public string[] paths;
	public bool followTarget;
	private bool isPlayed;
	public float minY;
	public float maxY;

	public bool startWalk;

	public GameObject explosionPref;
	private GameObject explosionObj;

	public bool canPlayDuplication = true;
	public float volumeMult = 1f;
	public float maxDistance = -1f;

	void Start(){
		explosionPref = Resources.Load<GameObject> ("Enemies/Bosses/TheFortress/stepExplosion");

	}

	private GameObject InitExplosion(){
		GameObject obj = GameObject.Instantiate<GameObject>(explosionPref);
		obj.transform.parent = GameManager.instance.bulletsGroup;
		obj.transform.position = transform.position;
		// The explosion's damage is scaled by this object's damage rate, and the spawned object is
		// destroyed after two seconds.
		obj.GetComponent<DamageTrigger>().damage *= GetComponent<DamageScaler>().damageRate;
		GameObject.Destroy(obj, 2f);

		return obj;
	}

	void Update(){
		if (startWalk) {
			if (transform.position.y <= minY) {
				if (!isPlayed) {
					isPlayed = true;
					SoundManager.Play3dSound (gameObject, paths, followTarget, canPlayDuplication, volumeMult, false, true, 60, false);

					// A new explosion is made only once the previous one has been destroyed.
					if(explosionObj == null){
						explosionObj = InitExplosion();
					}

				}
			} else {
				if (isPlayed) {
					if (transform.position.y > maxY) {
						isPlayed = false;
					}
				}
			}
		}


	}
}
