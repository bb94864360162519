/*
 * A three-lane spike trap whose lanes arm, thrust and retract independently. Start first takes any
 * JSON passed in through SetData, then clones bottom, top, body and spike visuals three times
 * under jntRotate and hides the template objects. It then rotates jntRotate to face the configured
 * direction and caches the bounds of this object's own BoxCollider2D. Each frame, Update box-casts
 * for the Character layer per lane and then steps that lane's state. Each lane moves through an
 * attack delay, an accelerating thrust, a one-second pause and a linear retraction. Per-lane state
 * lives in parallel arrays indexed 0 to 2, and SetData must run before Start for its JSON to
 * apply.
 */
using UnityEngine;
using LitJson;

public class HiddenSpike : MonoBehaviour {
	public SpikeType type;
	/// <summary>
	/// Scales cast directions and rotations. For example, a Horizontal trap with direct 1 rotates
	/// jntRotate to z -90, and with direct -1 to z 90.
	/// </summary>
	public int direct;
	private Vector3 startPos;
	private BoxCollider2D boxCollider;
	public float spikeLength = 0;
	/// <summary>
	/// Full stroke length: a spike's y scale is clamped at -FIXED_LENGTH, and the spike collider's
	/// height is set to it.
	/// </summary>
	private float FIXED_LENGTH = 1;
	public float attackDelay = 0.5f;
	public float attackSpeed = 2f;
	/// <summary>
	/// attackDelayCount, activeAttack, recoverAttack and recoverDelay only seed the per-lane arrays
	/// in Start.
	/// </summary>
	private float attackDelayCount = 0;
	private float[] attackDelayCounts;
	private bool activeAttack = false;
	private bool[] activeAttacks;
	private bool recoverAttack = false;
	private bool[] recoverAttacks;
	private float recoverDelay = 1f;
	public float recoverSpeed = 1f;
	private float[] recoverDelays;

	/// <summary>
	/// Cached once in Start from the collider at that moment; later movement of the trap does not
	/// refresh them.
	/// </summary>
	private float leftX;
	private float rightX;
	private float centerX;
	private float centerY;
	private float bottomY;
	private float topY;

	/// <summary>
	/// Per-lane thrust speed; it goes negative while a spike extends and is reset to 0 after
	/// retraction.
	/// </summary>
	private float[] velocities;
	private Transform[] spikes;

	/// <summary>
	/// Lane count; the offsets (i - 1) * 0.333 place the lanes at -0.333, 0 and 0.333 along local
	/// x.
	/// </summary>
	private int SPIKE_NUMBER = 3;
	public Transform jntRotate;
	public Transform hsTop;
	public Transform hsBody;
	public Transform hsBot;

	private Transform[] hsTops;
	private Transform[] hsBodys;
	private Transform[] hsBots;

	private JsonData data;

	void Start(){
		Destroy(GetComponent<SpriteTiling>());


		hsTops = new Transform[SPIKE_NUMBER];
		hsBodys = new Transform[SPIKE_NUMBER];
		hsBots = new Transform[SPIKE_NUMBER];
		
		activeAttacks = new bool[SPIKE_NUMBER];
		recoverAttacks = new bool[SPIKE_NUMBER];
		attackDelayCounts = new float[SPIKE_NUMBER];
		recoverDelays = new float[SPIKE_NUMBER];

		velocities = new float[SPIKE_NUMBER];
		spikes = new Transform[SPIKE_NUMBER];

		// Runs before the JSON block, so each lane's first countdown uses the inspector
		// attackDelay; a JSON attackDelay only takes effect once a recovery resets the counter.
		for (int i = 0; i < SPIKE_NUMBER; i++) {
			activeAttacks[i] = activeAttack;
			recoverAttacks[i] = recoverAttack;
			attackDelayCounts[i] = attackDelay;
			velocities[i] = 0;
			recoverDelays[i] = recoverDelay;
		}

		if (data != null) {
			// A type of 0 gives Horizontal and any other value gives Vertical; the numeric fields
			// are read as double and narrowed to float.
			type = (int)data["type"] == 0 ? SpikeType.Horizontal : SpikeType.Vertical;
			direct = (int)data["direct"];
			spikeLength = (float)(double)data["spikeLength"];
			attackDelay = (float)(double)data["attackDelay"];
			attackSpeed = (float)(double)data["attackSpeed"];
			recoverSpeed = (float)(double)data["recoverSpeed"];
		}

		// Each visual block runs only when its template is assigned. If the prefab fails to load,
		// it logs an error, leaves that array's entries null and keeps the template visible.
		if(hsBot != null){
			GameObject prefab = (GameObject)Resources.Load("Activities/HidenSpikeVisual");
			if(prefab == null){
				Debug.LogError("Missing prefab");
			} else {
				for (int i = 0; i < SPIKE_NUMBER; i++) {
					GameObject hsBotGO = (GameObject)Instantiate(prefab);
					hsBotGO.transform.parent = jntRotate;
					hsBotGO.transform.localPosition = hsBot.localPosition;
					hsBotGO.transform.localRotation = hsBot.localRotation;
					hsBotGO.transform.localScale = hsBot.localScale * 0.4f;
					// Vertical traps lift the bottom clones by 0.1 * direct, which is 0.1 up for
					// direct 1.
					if(type == SpikeType.Vertical){
						hsBotGO.transform.localPosition = hsBotGO.transform.localPosition + direct * Vector3.up * 0.1f;
					}

					hsBotGO.transform.localPosition = hsBotGO.transform.localPosition + Vector3.right * (i - 1) * 0.333f;
					hsBots[i] = hsBotGO.transform;
				}
				hsBot.gameObject.SetActive(false);
			}
		}

		if(hsTop != null){
			GameObject prefab = (GameObject)Resources.Load("Activities/HSTop");
			if(prefab == null){
				Debug.LogError("Missing prefab");
			} else {
				for (int i = 0; i < SPIKE_NUMBER; i++) {
					GameObject hsTopGO = (GameObject)Instantiate(prefab);
					hsTopGO.name = prefab.name;
					hsTopGO.transform.parent = jntRotate;
					hsTopGO.transform.localPosition = hsTop.localPosition;
					hsTopGO.transform.localRotation = hsTop.localRotation;
					hsTopGO.transform.localScale = hsTop.localScale * 0.6f;
					hsTopGO.transform.localPosition = hsTopGO.transform.localPosition + Vector3.right * (i - 1) * 0.333f;
					
					hsTops[i] = hsTopGO.transform;
					// A sorting order of -500 draws the tops behind most other sprites.
					hsTops[i].GetComponent<SpriteRenderer>().sortingOrder = -500;
				}
				hsTop.gameObject.SetActive(false);
			}
		}

		if(hsBody != null){
			GameObject hsBodyPrefab = (GameObject)Resources.Load("Activities/HSBody");
			if(hsBodyPrefab == null){
				Debug.LogError("Missing prefab");
			} else {
				for (int i = 0; i < SPIKE_NUMBER; i++) {
					GameObject hsBodyGO = (GameObject)Instantiate(hsBodyPrefab);
					hsBodyGO.name = hsBodyPrefab.name;
					hsBodyGO.transform.parent = jntRotate;
					hsBodyGO.transform.localPosition = hsBody.localPosition;
					hsBodyGO.transform.localRotation = hsBody.localRotation;
					hsBodyGO.transform.localScale = hsBody.localScale * 0.6f;
					hsBodyGO.transform.localPosition = hsBodyGO.transform.localPosition + Vector3.right * (i - 1) * 0.333f;
					hsBodys[i] = hsBodyGO.transform;

					hsBodys[i].GetComponentInChildren<SpriteRenderer>().sortingOrder = -500;
				}
				hsBody.gameObject.SetActive(false);
			}
		}

		// Horizontal uses z = -90 * direct. Vertical uses z = -90 + 90 * direct, so direct 1 gives
		// 0 and direct -1 gives -180.
		if (type == SpikeType.Horizontal) {
			Vector3 eulerAngle = jntRotate.localRotation.eulerAngles;
			eulerAngle.z = -90 * direct;
			jntRotate.localRotation = Quaternion.Euler (eulerAngle);
		} else {
			Vector3 eulerAngle = jntRotate.localRotation.eulerAngles;
			eulerAngle.z = -90 + 90 * direct;
			jntRotate.localRotation = Quaternion.Euler (eulerAngle);
		}

		// The spike clones copy rotation and scale from the child DamageTrigger. This block is
		// guarded by hsBody rather than by a spike template of its own.
		DamageTrigger dt = transform.GetComponentInChildren<DamageTrigger>();
		if(hsBody != null){
			GameObject prefab = (GameObject)Resources.Load("Activities/HSSpike");
			if(prefab == null){
				Debug.LogError("Missing prefab");
			} else {
				for (int i = 0; i < SPIKE_NUMBER; i++) {
					GameObject spikeGO = (GameObject)Instantiate(prefab);
					spikeGO.transform.parent = jntRotate;
					spikeGO.transform.localPosition = dt.transform.localPosition;
					spikeGO.transform.localRotation = dt.transform.localRotation;
					spikeGO.transform.localScale = dt.transform.localScale * 0.6f;
					// Replaces the position copied just above with the lane offset only; the next
					// line adds FIXED_LENGTH / 2 = 0.5 upward.
					spikeGO.transform.localPosition = Vector3.right * (i - 1) * 0.333f;
					spikeGO.transform.localPosition = spikeGO.transform.localPosition +  Vector3.up * FIXED_LENGTH / 2f;
					spikes[i] = spikeGO.transform;
					
					// Keeps the collider's vertical offset, centres it horizontally and sizes it
					// 0.2 wide by FIXED_LENGTH tall.
					spikes[i].GetComponent<BoxCollider2D>().offset = new Vector2(0, spikes[i].GetComponent<BoxCollider2D>().offset.y);
					// attack box size height
					spikes[i].GetComponent<BoxCollider2D>().size = new Vector2(0.2f, FIXED_LENGTH);
				}
				hsBody.gameObject.SetActive(false);
			}
		}

		startPos = transform.position;
		boxCollider = transform.GetComponent<BoxCollider2D>();

		// Edges come from world position plus offset plus or minus half size, ignoring transform
		// scale and rotation.
		centerY = GetCenterY(boxCollider);
		topY = GetTopY(boxCollider);
		bottomY = GetBottomY(boxCollider);

		centerX = GetCenterX(boxCollider);
		leftX = GetLeftX(boxCollider);
		rightX = GetRightX(boxCollider);
	}
    
	public void SetData(JsonData data){
		this.data = data;
	}

	/// <summary>
	/// Only an idle lane casts. Its box is centred on the collider centre shifted by the lane
	/// offset, is a third of the collider width and 1 tall, and travels 0.2 units along direct *
	/// up. Any Character hit arms the lane.
	/// </summary>
	private void CheckVertical(int index){
		if (!activeAttacks[index] && !recoverAttacks[index]) {
			int mask = 1 << LayerMask.NameToLayer("Character");
			RaycastHit2D[] hitInfos = Physics2D.BoxCastAll(new Vector2(centerX, centerY) + Vector2.right * (index - 1) * 0.333f, new Vector2(boxCollider.size.x / 3f, 1), 0, direct * Vector2.up, FIXED_LENGTH * 0.2f, mask);
			if(hitInfos.Length > 0){
				activeAttacks[index] = true;
			}
		}
	}

	/// <summary>
	/// The box here spans the whole collider width and is not offset per lane, so one character in
	/// range arms every idle lane in the same frame.
	/// </summary>
	private void CheckHorizontal(int index){
		if (!activeAttacks[index] && !recoverAttacks[index]) {
			int mask = 1 << LayerMask.NameToLayer("Character");
			RaycastHit2D[] hitInfos = Physics2D.BoxCastAll(new Vector2(centerX, centerY), new Vector2(boxCollider.size.x, 1), 0, direct * Vector2.right, FIXED_LENGTH * 0.2f, mask);
			if(hitInfos.Length > 0){
				activeAttacks[index] = true;
			}
		}
	}

	/// <summary>
	/// For attackSpeed 2, velocity after t seconds is -2t and scale y is about -t², so the spike
	/// reaches -1 in roughly one second. The sound plays on the frame the delay counter crosses
	/// below zero.
	/// </summary>
	void UpdateSpikeAction(int index){
		if (activeAttacks[index]) {
			if (attackDelayCounts[index] > 0) {
				attackDelayCounts[index] -= Time.deltaTime;
				if(attackDelayCounts[index] < 0){
					SoundManager.Play3dSound(gameObject, "Sounds/SFX/spike", true, true, 1f, false, true, 50f, false);
				}
			}else {
				Vector3 newSpikeScale = spikes[index].transform.localScale;
					
				velocities[index] -= attackSpeed * Time.deltaTime;
					
				newSpikeScale.y = newSpikeScale.y + velocities[index] * Time.deltaTime;
					
					
				// Reaching full length clamps the scale, switches the lane to recovery and sets a
				// fixed one-second pause.
				if(newSpikeScale.y <= -FIXED_LENGTH){
					newSpikeScale.y = -FIXED_LENGTH;
					activeAttacks[index] = false;
					recoverAttacks[index] = true;
					recoverDelays[index] = 1f;
				}
					
				spikes[index].transform.localScale = newSpikeScale;

				// The top cap sits at 0.4 - 0.9 * scale.y, so it is 0.4 at rest and 1.3 at full
				// length.
				hsTops[index].transform.localPosition = new Vector3(hsTops[index].transform.localPosition.x, 0.4f - (newSpikeScale.y * 0.9f), hsTops[index].transform.localPosition.z);
				// Lengths shorter than 0.25 are treated as -0.25, giving a body y scale of 0.025
				// near rest and -0.65 at full length.
				if (newSpikeScale.y > -0.25f) {
					newSpikeScale.y = -0.25f;
				}
				hsBodys[index].transform.localScale = new Vector3(hsBodys[index].transform.localScale.x, (newSpikeScale.y * 0.9f) + 0.25f, hsBodys[index].transform.localScale.z);
			}
		}
		// After the pause, scale rises linearly by recoverSpeed per second (one second from -1 to
		// 0 at speed 1). At 0 the lane becomes idle again with its delay and velocity reset.
		if (recoverAttacks[index]) {
			if(recoverDelays[index] > 0){
				recoverDelays[index] -= Time.deltaTime;
			}
			else if(spikes[index].localScale.y < 0){
				Vector3 newSpikeScale = spikes[index].transform.localScale;
				
				newSpikeScale.y = newSpikeScale.y + recoverSpeed * Time.deltaTime;
				
				
				if(newSpikeScale.y >= 0){
					newSpikeScale.y = 0;
					recoverAttacks[index] = false;
					attackDelayCounts[index] = attackDelay;
					velocities[index] = 0;
				}
				
				spikes[index].transform.localScale = newSpikeScale;

				hsTops[index].transform.localPosition = new Vector3(hsTops[index].transform.localPosition.x, 0.4f - (newSpikeScale.y * 0.9f), hsTops[index].transform.localPosition.z);
				if (newSpikeScale.y > -0.25f) {
					newSpikeScale.y = -0.25f;
				}
				// Unlike the thrust phase, this uses y + 0.25 without the 0.9 factor, so the body
				// is -0.75 at full length here.
				hsBodys[index].transform.localScale = new Vector3(hsBodys[index].transform.localScale.x, (newSpikeScale.y) + 0.25f, hsBodys[index].transform.localScale.z);
			}
		}
		// The cap is opaque only above its rest height of 0.4. Alpha is toggled only when it is
		// exactly 0 or 1.
		if (hsTops[index] != null && hsTops[index].GetComponent<SpriteRenderer>() != null) {
			SpriteRenderer sRender = hsTops[index].GetComponent<SpriteRenderer>();
			if (hsTops [index].transform.localPosition.y > 0.4f) {
				if(sRender.color.a == 0){
					sRender.color = new Color(1, 1, 1, 1);
				}
			}
			if (hsTops [index].transform.localPosition.y <= 0.4f) {
				if(sRender.color.a == 1){
					sRender.color = new Color(1, 1, 1, 0);
				}
			}
		}
	}

	void Update(){
		for (int i = 0; i < SPIKE_NUMBER; i++) {
			if (type == SpikeType.Horizontal) {
				CheckHorizontal(i);
			} else {
				CheckVertical(i);
			}

			UpdateSpikeAction(i);
		}
	}

	/// <summary>
	/// Pure geometry on the given collider, in world units: position plus offset, plus or minus
	/// half the size.
	/// </summary>
	public float GetBottomY(BoxCollider2D box2D){
		return box2D.transform.position.y + box2D.offset.y - box2D.size.y/2;
	}

	public float GetLeftX(BoxCollider2D box2D){
		return box2D.transform.position.x + box2D.offset.x - box2D.size.x/2;
	}

	public float GetRightX(BoxCollider2D box2D){
		return box2D.transform.position.x + box2D.offset.x + box2D.size.x/2;
	}

	private float GetTopY(BoxCollider2D box2D){
		return box2D.transform.position.y + box2D.offset.y + box2D.size.y/2;
	}

	private float GetCenterY(BoxCollider2D box2D){
		return box2D.transform.position.y + box2D.offset.y ;
	}
	
	private float GetCenterX(BoxCollider2D box2D){
		return box2D.transform.position.x + box2D.offset.x ;
	}
}
