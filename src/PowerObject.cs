/*
 * A power source that registers with GameManager at start and can be toggled by the Character.
 * Entering its trigger creates or reshows a prompt label, which is kept above the object on screen
 * each frame. While that label is visible and is GUIManager's current one, Interact or the
 * joystick action flips the status and GameManager updates powers.
 */
using UnityEngine;

public class PowerObject : MonoBehaviour {
	
	public bool startStatus;
	public bool status = false;
	public GameObject openLabelPref;
	public GameObject openLabel;
	public TextMesh statusText;

	void Start () {
        GameManager.instance.AddPower(this);
	}

    void Update() {
        UpdateTextPosition();
        // A press is ignored unless this object's label is visible and is the current open label,
        // so nearby objects with other prompts do not toggle.
        if (GetComponent<Collider2D>() != null && openLabel != null && openLabel.activeSelf && openLabel == GUIManager.instance.currentOpenLabel) {
            if(KeyManager.GetButtonDown("Interact") || (Joystick_button.instance != null && Joystick_button.instance.Joystick_action)) {
                SetStatus(!status);
            }
        }
    }

    public void SetStatus(bool status) {
        this.status = status;
        if(statusText != null) {
            statusText.text = status? "ON" : "OFF";
        }
        // GameManager is notified on every call, even when the value did not change.
        GameManager.instance.UpdatePowersStatus();
    }

    void OnTriggerEnter2D(Collider2D collider) {
        if(collider.name == "Character") {
            if(openLabel == null) {
				GameObject tempObj = Instantiate(openLabelPref) as GameObject;
                openLabel  = tempObj;
                openLabel.transform.parent = UIIngame.instance.bottomLeft;
                // Reparenting keeps the world scale, so the local scale is reset to one under the
                // UI anchor.
                openLabel.transform.localScale = Vector3.one;
                UpdateTextPosition();
            }else {
                openLabel.SetActive(true);
            }
        }
    }

    void OnTriggerExit2D(Collider2D collider) {
        if (collider.name == "Character" && openLabel != null) {
            openLabel.SetActive(false);
        }
    }

    void UpdateTextPosition() {
        if (Camera.main == null) return;
        if (openLabel == null) return;
        if (!openLabel.gameObject.activeSelf) return;
        Vector3 heightOffset = Vector3.zero;
        // For a box collider the label sits at its top edge: an offset.y of 0.5 and a size.y of 2
        // put it 1.5 above the pivot. Other colliders use the pivot itself.
        if (GetComponent<Collider2D>() is BoxCollider2D) {
            BoxCollider2D collider = (BoxCollider2D)GetComponent<Collider2D>();
            heightOffset = Vector3.up * (collider.offset.y + collider.size.y / 2f);
        }
        
        Vector3 pos = UIIngame.GetNGUIPosFromWorldPos(transform.position + heightOffset);
        openLabel.transform.position = pos;
        
    }

    void OnDestroy() {
        if(openLabel != null) {
            Destroy(openLabel.gameObject);
        }
    }
}
