using UnityEngine;

/// <summary>
/// Preview camera rig. Keys turn it at a fixed rate and mouse drag turns it directly. It starts
/// hidden, and other code reaches it through the static instance.
/// </summary>
public class FormCharacterCamera : MonoBehaviour {
	public Camera cam;

	public static FormCharacterCamera instance;

	void Awake()
	{
		instance = this;
		cam = transform.GetComponentInChildren<Camera>();
		// The static instance is set before deactivating, so other code can still find and show
		// this hidden object.
		gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	float rotateSpeed = 0f;
	/// <summary>
	/// While a rotate key is held, the rig turns 180 degrees per second. For example, 0.5 s of
	/// holding gives 90 degrees. Releasing either rotate key stops it, even if the other key is
	/// still down.
	/// </summary>
	void Update () 
	{
		// Rotation Speed must be Zero if there's no input or same rotation as previous frame
		if (KeyManager.GetButtonDown("Rotate Left")) {
			rotateSpeed = -180f;
		}
		if (KeyManager.GetButtonDown("Rotate Right")) {
			rotateSpeed = 180f;
		}
		if (KeyManager.GetButtonUp("Rotate Right") || KeyManager.GetButtonUp("Rotate Left")) {
			rotateSpeed = 0f;
		}

		if (rotateSpeed != 0) {
			transform.Rotate(0, rotateSpeed * Time.deltaTime, 0);
		}

	}

	/// <summary>
	/// The drag delta x is used as degrees of yaw without frame-time scaling, so faster drags turn
	/// further.
	/// </summary>
	public void onMouseDrag (Vector2 delta)
	{
		transform.Rotate(0, delta.x, 0);
	}
	
}
