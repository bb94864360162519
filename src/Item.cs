/*
 * Base pickup. Unless inited, it launches upward with random spread and cannot be collected for
 * 0.3 s. While attracted, gravity is off and it is pulled toward the character's magnet. When an
 * ItemCollector overlaps it after the delay, a collector under Character activates it; any other
 * collector only removes it. isTriggered makes collection happen once.
 */
using UnityEngine;
using System;

public class Item : MonoBehaviour {
    
	public static float FLY_TO_INV_SPEED = 120;
	public static float MagnetForce = 60;
	public int value;
	public bool inited;
	/// <summary>
	/// Not read in the shown code.
	/// </summary>
	bool actived;

	Vector2 startVelocity = new Vector2(0,12);
	float delayTime;

	public virtual void Start() {
		if (! inited) {
            delayTime = 0.3f;
		}

		if (! inited) {
            // Example: (0, 12) plus a random (-3..3, -1..1), so items fan out upward.
            GetComponent<Rigidbody2D>().velocity = startVelocity+new Vector2(UnityEngine.Random.Range(-3f,3f),UnityEngine.Random.Range(-1f,1f));	
        }
	}

	public virtual void Update() {
		if (delayTime>0) {
			delayTime -= Time.deltaTime;
		}

		// Needs Character.instance to exist; the pull stops once the item has been triggered.
		if (isAttracted && !isTriggered && Character.instance.itemMagnet!=null) {
            Rigidbody2D rigidBody = GetComponent<Rigidbody2D>();
            if (rigidBody == null) {
                return;
            }
			// Inside 0.5 units the item is stopped instead of pushed, so it does not overshoot and
			// orbit the magnet.
			if (Vector3.Distance(transform.position,Character.instance.itemMagnet.transform.position)>0.5f){
				rigidBody.AddForce(MagnetForce*Vector3.Normalize(Character.instance.itemMagnet.transform.position-transform.position));	
			}else{
				rigidBody.velocity = Vector3.zero;
			}
		}

    }
	
	/// <summary>
	/// Physics is removed first so the item cannot trigger again while OnItemActive runs.
	/// </summary>
	public virtual void Active() {
		RemoveItem();
		OnItemActive(value);
	}

	protected virtual void RemoveItem() {
		isTriggered = true;
        Destroy(GetComponent<Rigidbody2D>());
		Destroy(GetComponent<Collider2D>());
		float tweenTime = 0.3f;
        // Floats up 1.5 units and fades out over 0.3 s, then the object is destroyed.
        TweenPosition.Begin(gameObject, tweenTime, transform.localPosition+Vector3.up*1.5f);
        TweenAlphaUnitySprite.Begin(gameObject.GetComponentInChildren<SpriteRenderer>().gameObject, tweenTime, 0.0f);
		Destroy(gameObject,tweenTime);

	}
	
	bool _isAttracted;
	protected bool isTriggered;
	public bool isAttracted{
		get{
			return _isAttracted;
		}set{
			_isAttracted = value;
            // Requires a Rigidbody2D; being attracted turns off gravity and moves the item to the
            // CoinAttracted layer.
            GetComponent<Rigidbody2D>().gravityScale = _isAttracted ? 0 : 1;
            gameObject.layer = LayerMask.NameToLayer(_isAttracted?"CoinAttracted":"Coin");
        }
	}


	//JUMP INTO INVENTORY
	void OnTriggerStay2D(Collider2D collider) {
		// Stay as well as Enter lets an item already overlapping the collector be taken once its
		// delay expires.
		if (!isTriggered && collider.GetComponent<ItemCollector>() != null && delayTime <= 0) {
			// The collector's parent must exist; only a parent named Character grants the item.
			if (collider.gameObject.transform.parent.name == "Character") {
				Active();
			} else {
				RemoveItem();
			}
		}
	}

	void OnTriggerEnter2D(Collider2D collider) {
		if (!isTriggered && collider.GetComponent<ItemCollector>() != null && delayTime <= 0) {
			if (collider.gameObject.transform.parent.name == "Character") {
				Active();
			} else {
				RemoveItem();
			}
		}
	}

	float GetTopY(BoxCollider2D box2D) {
		return box2D.transform.position.y+box2D.offset.y+box2D.size.y/2;
	}

	/// <summary>
	/// Subclasses replace this; the base reports this.value, not the parameter, to quests.
	/// </summary>
	public virtual void OnItemActive(int value){
		QuestManager.instance.UpdateSideQuests(name,"item",this.value);
		QuestManager.instance.UpdateActionCollection(name, this.value);
	}
}
