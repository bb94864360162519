/*
 * Keeps one pushable box alive at spawnPos. The prefab is spawned under
 * GameManager.instance.bulletsGroup, and once the current box is gone a new one follows after
 * waitTime, unless a Character blocks the spawn lane. After the box has moved more than 2 units
 * from spawnPos, its life counts down. In the last 5 seconds its BoxParts children wobble. When
 * the count runs out, the box stops colliding, is flagged broken, its parts fall under physics,
 * and it is destroyed a second later.
 */
using UnityEngine;
using LitJson;

public class BoxBase : MonoBehaviour {

	public GameObject boxPref;
	public Transform spawnPos;

	private int boxCount;
	public float waitTime;
	private float waitTimer;

	public JsonData data;
	Vector3 direction;
	private GameObject boxObj;
	public float boxLifeTime;
	private float boxLifeTimer;
	private bool isOut;

	// Use this for initialization
	void Start () {
		// Only these four exact angles set a direction; any other angle leaves direction at
		// Vector3.zero.
		if (this.transform.localRotation.eulerAngles.z == 0) {
			direction = Vector3.up;
		}
		else if (this.transform.localRotation.eulerAngles.z == 90) {
			direction = Vector3.left;
		}
		else if (this.transform.localRotation.eulerAngles.z == 180) {
			direction = Vector3.down;
		}
		else if (this.transform.localRotation.eulerAngles.z == 270) {
			direction = Vector3.right;
		}
		if (boxObj == null) {
			boxObj = SpawnBox();
		}
		// waitTimer and boxLifeTimer keep the Inspector values, so the live waitTime and
		// boxLifeTime countdowns can be restored after each use.
		waitTimer = waitTime;
		boxLifeTimer = boxLifeTime;
	}

	void breakingBox(Transform boxParts, float speed) {
		for (int i = 0; i < boxParts.childCount; i ++) {
			// Each child picks a random axis every frame; speed is in degrees per second, e.g. 10
			// - 2 = 8 with 2 seconds of life left.
			int index = Random.Range(0,2);
			if (index == 0) {
				boxParts.GetChild(i).Rotate(Vector3.right,speed * Time.deltaTime);
			}
			else if (index == 1) {
				boxParts.GetChild(i).Rotate(Vector3.up,speed * Time.deltaTime);
			}
		}
	}
	void brokenBox(Transform boxParts) {
		for (int i = 0; i < boxParts.childCount; i ++) {
			int index = i;
			GameManager.instance.StartDelay (Random.Range(0, 0.5f), () => {
				var b = boxParts.GetChild(index).gameObject.GetOrAddComponent<BoxCollider2D>();
				b.isTrigger = true;
				var r = boxParts.GetChild(index).gameObject.GetOrAddComponent<Rigidbody2D>();
				r.gravityScale = 1;
			});
			GameManager.instance.StartDelay (1, () => {
				Destroy(boxObj);
			});
		}
	}

	// Update is called once per frame
	void Update () {
		if (boxObj == null) {
			if (waitTime >= 0) {
				waitTime -= Time.deltaTime;
			}
			else {
				// waitTime stays negative while the lane is blocked, so this check repeats every
				// frame until it clears.
				if (StuckOnTop()) {
					return;
				}
				boxObj = SpawnBox();
				isOut = false;
				waitTime = waitTimer;
			}
		}
		else {
			if (Vector3.Distance(boxObj.transform.position,spawnPos.position) > 2 && !isOut) {
				isOut = true;
			}
			// isOut is not reset here; it is cleared when the next box is spawned.
			if (isOut && boxLifeTime >= 0) {
				boxLifeTime -= Time.deltaTime;
				if (boxLifeTime < 0) {
					boxObj.GetComponent<Collider2D>().enabled = false;
					boxObj.GetComponent<PushingBox>().broken = true;
					brokenBox(boxObj.transform.FindChild("BoxParts"));
					boxLifeTime = boxLifeTimer;
				}
				else if (boxLifeTime < 5) {
					breakingBox(boxObj.transform.FindChild("BoxParts"),10 - boxLifeTime);
				}

			}
		}
	}

	bool StuckOnTop() {
		int layerBed = 1 << LayerMask.NameToLayer ("Character");
		// The 2x1 box starts 2 units behind spawnPos and sweeps 2.5 units along direction, ending
		// half a unit past the spawn spot.
		RaycastHit2D[] hit = Physics2D.BoxCastAll(new Vector2(spawnPos.position.x - (2 * direction.x),spawnPos.position.y - (2 * direction.y)),new Vector2(2,1),0,direction,2.5f,layerBed);
		if (hit.Length > 0) {
			return true;
		}
		return false;
	}
	GameObject SpawnBox(){
		var obj = Instantiate (boxPref) as GameObject;
		obj.transform.parent = GameManager.instance.bulletsGroup;
		obj.transform.localScale = Vector3.one;
		obj.transform.position = spawnPos.position;
		return obj;
	}
}
