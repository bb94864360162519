/*
 * A switch that flips between on and off sprites and plays a sound as it sends OnSwitchTrigger to
 * its targets on each change. Settings may come from JSON passed to SetData before Start runs. In
 * Attack mode, a team 0 DamageTrigger toggles it once the delay countdown is below zero. In
 * StandOn mode it stays on while any live Character-layer object is inside.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class SwitchController : MonoBehaviour {

    public SwitchType type;

    public float delayTime = 0.5f;

    public List<GameObject> targetObjs = new List<GameObject>();

    public Transform onSprite;
    public Transform offSprite;

    public bool status = false;
    public bool isEverTurnedOn = false;

    private List<GameObject> standOnObjs = new List<GameObject>();

    private JsonData data;

	void Start () {
		if(data != null) {
            // A type of 0 selects Attack and any other value selects StandOn. Targets are looked
            // up by name with GameObject.Find.
            type = data["type"].ToInt() == 0? SwitchType.Attack : SwitchType.StandOn;
            // LitJson's explicit double conversion needs the value to be stored as a real number.
            delayTime = (float)(double)data["delayTime"];
            for (int i = 0; i < data["targetObjs"].Count; i++) {
                GameObject targetObj = GameObject.Find(data["targetObjs"][i].ToString());
                targetObjs.Add(targetObj);
            }
        }
        // Applies the starting status so the sprites match it before any toggle.
        SetStatus(status);
	}

    public void SetData(JsonData data) {
        this.data = data;
    }

    void SetStatus(bool status) {
        this.status = status;
        onSprite.gameObject.SetActive(this.status);
        offSprite.gameObject.SetActive(!this.status);
    }

    void SendMessageToTargetObjs(string message) {
        SoundManager.Play3dSound(this.gameObject, "Sounds/SFX/light_switch", true, true, 1f, false, true, 50f, false);
        for (int i = 0; i < targetObjs.Count; i++) {
            targetObjs[i].SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
    }

    void OnTriggerEnter2D(Collider2D collider) {
        if (collider == null) return;
        if (type == SwitchType.Attack) {
            DamageTrigger trigger = collider.GetComponent<DamageTrigger>();
            if(trigger != null && trigger.teamId == 0 && delayTime < 0) {
                // Rearms the delay: a further hit toggles the switch only after Update has counted
                // these 0.5 seconds down below zero.
                delayTime = 0.5f;
                SetStatus(!status);
                SendMessageToTargetObjs("OnSwitchTrigger");


            }
        }
        if(type == SwitchType.StandOn) {
            if(collider.gameObject.layer == LayerMask.NameToLayer("Character")) {
                // An object with several colliders may be added more than once; each exit removes
                // one entry.
                standOnObjs.Add(collider.gameObject);
            }
        }
    }

    void OnTriggerExit2D(Collider2D collider) {
        if (type == SwitchType.StandOn) {
            if (collider.gameObject.layer == LayerMask.NameToLayer("Character")) {
                standOnObjs.Remove(collider.gameObject);
            }
        }
    }

    void FixedUpdate() {
        transform.position = transform.position;
    }

    void Update() {
        if (delayTime > 0) delayTime -= Time.deltaTime;
        if(type == SwitchType.StandOn) {
            // The count skips destroyed objects, which compare equal to null in Unity, so a
            // Character destroyed inside the trigger does not hold the switch on.
            if(NotNullGameObjectCount(standOnObjs) > 0) {
                if (!status) {
                    SetStatus(!status);
                    SendMessageToTargetObjs("OnSwitchTrigger");

                    if(status && !isEverTurnedOn) {
                        isEverTurnedOn = true;
                    }
                }
            }else {
                if (status) {
                    SetStatus(!status);
                    SendMessageToTargetObjs("OnSwitchTrigger");
                }
            }
        }
    }

    int NotNullGameObjectCount(List<GameObject> listObjs) {
        int count = 0;
        for (int i = 0; i < listObjs.Count; i++) {
            if (listObjs[i] != null) {
                count++;
            }
        }
        return count;
    }
}
