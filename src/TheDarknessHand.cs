/*
 * Drives one boss hand grab. It waits delayTime, then closes and checks for the character just
 * above itself. A caught character is pinned to rootPos with input locked for duration seconds;
 * otherwise a plain damage trigger is enabled. The hand then releases, tells the TheDarkness on
 * its parent to play handRelease, and destroys itself a second later.
 */
using UnityEngine;
using System.Collections;

public class TheDarknessHand : MonoBehaviour {

	public GameObject handDamageOverTimeTrigger;
	public GameObject handDamageTrigger;
	public Transform rootPos; // root of bone create
	public float delayTime;
	public float duration; // duration time
	public bool closed; 
	public float lifeTime = 0f;
	public ParticleSystem prepareParticle;

	private Animator handAnim;

	private bool catchedChar;
	// Use this for initialization
	void Start () {
		handDamageOverTimeTrigger.SetActive(false);
		handDamageTrigger.SetActive(false);
		handAnim = transform.FindChild("Animation").GetComponent<Animator>();
	}

	void OnDestroy() {
		
	}

	// Update is called once per frame
	void Update () {
		// Pinning runs every frame, so the character cannot move away while caught.
		if(catchedChar) {
			Character.instance.transform.position = rootPos.position;
		}

		// closed makes the delay countdown run only once.
		if(closed) return;

		if(delayTime > 0) {
			delayTime -= Time.deltaTime;
		} else {
			closed = true;

			prepareParticle.Stop();
			handAnim.SetTrigger("start");
			StartCoroutine(HoldCharacter(duration));
		}
	}

	IEnumerator HoldCharacter(float duration) {
		handAnim.SetTrigger("catch");
		yield return new WaitForSeconds( 0.2f );
		// Checks a circle of radius 1 centred one unit above the hand. Only a collider named
		// "Character" counts as caught.
		Collider2D[] colliders = Physics2D.OverlapCircleAll(new Vector2(transform.position.x, 
			transform.position.y +1), 1);
		foreach(Collider2D overlapCol in colliders) {
			if(overlapCol.name == "Character") {
				handDamageOverTimeTrigger.SetActive(true);
				catchedChar = true;
				Character.instance.transform.position = rootPos.position;
				CharController.instance.ClearInput();
				CharController.instance.IncreaseLockControllerCount();
				Character.instance.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
				Character.instance.animator.SetBool("fall2", true);
				lifeTime = duration;
				break;
			}
		}
		
		if(!handDamageOverTimeTrigger.activeSelf) {
			handDamageTrigger.SetActive(true);
		}
		// lifeTime stays at its initial value when nothing was caught, so the release follows
		// almost at once.
		yield return new WaitForSeconds( lifeTime );
		 
		catchedChar = false; 
		transform.parent.GetComponent<TheDarkness>().tdAnim.SetTrigger("handRelease");
		handAnim.SetTrigger("release"); 
		CharController.instance.DecreaseLockControllerCount();
		Character.instance.animator.SetBool("fall2", false);
		handDamageOverTimeTrigger.SetActive(false);
		handDamageTrigger.SetActive(false);	

		if (gameObject != null)
			Destroy(gameObject, 1);
	}
}
