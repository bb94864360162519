using UnityEngine;

/// <summary>
/// Forwards trigger entries to subscribers, so another object can react to this collider.
/// </summary>
public class IndirectEventDispatcher : MonoBehaviour {
	public delegate void OnTriggerEnterEvent(Collider2D col);
	public event OnTriggerEnterEvent onTriggerEnter;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnTriggerEnter2D (Collider2D col) {
		// Subscribers run in order of subscription; with none the event is dropped.
		if (onTriggerEnter != null) {
			onTriggerEnter(col);
		}
	}
}
