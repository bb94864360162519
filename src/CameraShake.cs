using UnityEngine;

public class CameraShake : MonoBehaviour
{

    // Transform. If none is given, this script will attempt to set the value of camTransform to the transform component of the game object this script is attached to.
    public Transform camTransform;
    // How much the camera shakes.
    public float shakeAmount = 0.7f;
    // A modifier for how quickly the camera shakes.
    public float decreaseFactor = 1;
    // The initial position of the GameObject.
    Vector3 originalPos;

    public float shake;

    void Awake()
    {
        if (camTransform == null)
        {
            camTransform = GetComponent(typeof(Transform)) as Transform;
        }
    }

    void OnEnable()
    {
    }

    void Update()
    {
        if (shake > 0)
        {
            // Offsets accumulate on the current position rather than the saved original, so the
            // camera drifts unless something else resets it.
            camTransform.localPosition = camTransform.localPosition + Random.insideUnitSphere * shakeAmount;
            shake -= RealTime.deltaTime * decreaseFactor;
        }
        else
        {
            // Amount resets at the end so the next Shake's Max starts from zero.
            shake = 0f;
            shakeAmount = 0f;
        }
	}

    public void Shake(float duration = 0.5f, float shakeAmount = 0.7f, float decreaseFactor = 1)
    {
        // Overlapping shakes keep the longer duration and the stronger amount; only the decay rate
        // is replaced.
        shake = Mathf.Max(shake, duration);
        this.shakeAmount = Mathf.Max(this.shakeAmount, shakeAmount);
        this.decreaseFactor = decreaseFactor;
    }

    public void StopShake()
    {
        shake = 0;
        shakeAmount = 0;
    }
}
