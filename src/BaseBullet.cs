/*
 * Builds a bullet's visuals on Awake: a projectile effect as a child of the bullet and an impact
 * effect under impactContainer, both on the bullet sorting order.
 */
using UnityEngine;

public class BaseBullet : MonoBehaviour {
	public GameObject prefabProjectile;
	public GameObject projectile;
	public GameObject prefabImpact;
	public GameObject impact;
	public GameObject impactContainer;
	public Vector3 impactOffset;
	// Use this for initialization
	void Awake () {
		// Awake runs inside Instantiate, so projectile and impact exist before the spawning code
		// sets any bullet fields; both prefabs and impactContainer must already be assigned.
		initParticle();
	}
	
	void Start () {
	
	}
	void Update () {
	
	}
	public void initParticle(){
		projectile = (GameObject)Instantiate(prefabProjectile);
		projectile.transform.parent = transform;
		projectile.transform.localScale = Vector3.one;
		projectile.transform.localPosition = Vector3.zero+impactOffset;
		projectile.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
		
		impact = (GameObject)Instantiate(prefabImpact);
		impact.transform.parent = impactContainer.transform;
		impact.transform.localScale = Vector3.one;
		impact.transform.localPosition = Vector3.zero;
		impact.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);

	}
}
