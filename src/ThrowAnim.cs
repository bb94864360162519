/*
 * Vendor coin toss: Throw sets the animator's throwing flag, and 0.1 s later the coin appears with
 * an upward speed of 6–7 and a random spin. Update integrates the coin under Physics2D gravity
 * until it falls back to the height saved in Start, then hides it and clears the flag.
 */
using UnityEngine;
using System.Collections;

public class ThrowAnim : MonoBehaviour {

	public Animator vendorAnimator;
	public Transform coin;
	public Vector3 velocity;
	private float limitY;
	private float throwTime;
	private float rotateVe = 200f;
	// Use this for initialization
	void Start () {	
		limitY = coin.transform.localPosition.y;

		throwTime = Time.time + Random.Range(2f, 4f);

	}
	public void Throw()
	{
		// No new throw while the coin is still in the air.
		if (coin.gameObject.activeSelf)
		{
			return;
		}else {

			vendorAnimator.SetBool ("throwing", true);
		
			StartCoroutine(ApplyThrow());
			throwTime = Time.time + Random.Range(3f, 6f);
		}




	}

	IEnumerator ApplyThrow()
	{
		yield return new WaitForSeconds(0.1f);

		coin.gameObject.SetActive(true);	

		velocity = new Vector3(0, 6 + Random.Range(0f,1f) );

		rotateVe = 200 + Random.Range(0, 50);
		// Integer ranges: the spin is 200–249, and 0 or 1 picks its sign.
		rotateVe = Random.Range(0,2)== 0? rotateVe : -rotateVe;

	}
	// Update is called once per frame
	void Update () {
		if(Time.time > throwTime)
		{
			Throw();
		}
		if(coin.transform.localPosition.y <= limitY && velocity.y < 0)
		{
			if(coin.gameObject.activeSelf)
			{
				coin.gameObject.SetActive(false);
				vendorAnimator.SetBool ("throwing", false);
			}
			return;
		}
		coin.transform.position += velocity*Time.deltaTime;
		velocity += new Vector3(Physics2D.gravity.x*Time.deltaTime, Physics2D.gravity.y*Time.deltaTime);
		coin.transform.Rotate(Vector3.forward*rotateVe*Time.deltaTime);
	}
}
