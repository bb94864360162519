using UnityEngine;

public class RotateAround : MonoBehaviour
{
    public float rotateSpeed = 30f;
	// Use this for initialization
	void Start () {
	
	}
	
    // Update is called once per frame
    void Update()
    {
        // The rotation turns at rotateSpeed degrees per second around the local z axis.
        transform.RotateAroundLocal(Vector3.forward, rotateSpeed * Mathf.Deg2Rad * Time.deltaTime);
    }

    public void ResetAngle(float angle)
    {
        // The angle parameter is not used here. The rotation is always reset to identity.
        transform.localRotation = Quaternion.identity;
    }
}
