/*
 * Runs a player shield that absorbs enemy projectiles: when a bullet-layer object with a
 * DamageTrigger enters it, the shield plays a block effect, takes a reduced share of the damage
 * off the character's health and destroys the bullet. That share is fixed once in Start from the
 * configured block percentage. Destroying the shield clears the character's shielding flag and
 * leaves an explosion effect in the bullets group for five seconds.
 */
using UnityEngine;

public class ShieldBullet : MonoBehaviour
{
	private CircleCollider2D circleCollider;
	public GameObject explosionPref;
	public GameObject blockPref;
	private GameObject blockParticle;
	private float receiveDmgRatio;

	private float size = 3;

	// Use this for initialization
	void Start ()
	{
		SoundManager.Play3dSound (gameObject, "Sounds/SFX/spell_shield", false, true, 1, false, true);
		// With blockPercent 75 the ratio is 0.25, so a 30-damage bullet costs Mathf.Floor(7.5) = 7
		// health.
		receiveDmgRatio = 1 - (ConfigManager.equipmentsConfig ["offhand"] ["items"] ["Shield"] ["blockPercent"].ToFloat () / 100f);
	}

	void OnDestroy ()
	{
		SoundManager.Play3dSound (Character.instance.gameObject, "Sounds/SFX/spell_shield_remove", false, true, 1);
		Character.instance.shielding = false;

		GameObject _explosion = Instantiate (explosionPref) as GameObject;
		_explosion.transform.parent = GameManager.instance.bulletsGroup;
		_explosion.transform.localScale = Vector3.one;
		_explosion.transform.position = transform.position;
		Destroy (_explosion, 5);
	}
	// Update is called once per frame
	void Update ()
	{
	}

	void OnTriggerEnter2D (Collider2D collider)
	{
		if (collider.gameObject.layer == LayerMask.NameToLayer ("Bullet"))
		{
			if (collider.GetComponent<DamageTrigger> () == null)
				return;
			PlayExplosionFX (collider.transform.position);

			float hrlthReceived = Mathf.Floor (collider.GetComponent<DamageTrigger> ().damage * receiveDmgRatio);
			float critScale = 1;
#region DMG UPDATE
			Character.instance.lifeUnit.SetHealth (Character.instance.lifeUnit.health - hrlthReceived);
			GameManager.instance.CreateDamageUp (hrlthReceived, critScale, Character.instance.transform.position, Color.red);

			Destroy (collider.gameObject);
			Debug.Log ("blocked " + collider.name);
			#endregion
		}
	}

	private void PlayExplosionFX (Vector3 pos)
	{
		float angle = Vector3.Angle (transform.position, pos);
		blockParticle = gameObject.InstantiatePrefab (blockPref);
		blockParticle.transform.parent = transform;
		Vector3 directionNormalized = (pos - transform.position);
		// Vector3.Angle is unsigned, so the particle turns by the angle from the right minus 90: a
		// hit straight above gives 0, and one straight to the right gives -90.
		blockParticle.transform.localRotation = Quaternion.Euler (new Vector3 (0f, 0f, Vector3.Angle (directionNormalized, Vector3.right) - 90f));
		blockParticle.transform.position = pos;
		blockParticle.SetSortingOrder (GUIManager.SORTING_ORDER_BULLET);
		blockParticle.SetActive (true);
	}
}
