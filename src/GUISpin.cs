/*
 * Rotates the transform about spinDirection at 720 degrees per second of RealTime until the
 * requested number of rounds is counted, then stops and fires onSpinComplete once. Start begins
 * the first spin, and StartSpinning restarts it.
 */
using UnityEngine;

public class GUISpin : MonoBehaviour {
    public float rounds = 1f;
    public float duration = 0.5f;

    public Vector3 spinDirection = new Vector3(0, 1, 0);

    Quaternion startQuatenion;

    float spinnedRounds;

    public delegate void OnSpinComlete ();
    public OnSpinComlete onSpinComplete;
    bool isCompleteFired;
    bool isStarted;

    void Start () {
        StartSpinning();
    }

    void Update () {
        if (isStarted) {
            if (spinnedRounds < rounds) {
                // The degrees for this frame are counted as a fraction of a round. spinDirection
                // scales the rotation but not the count, so (0,2,0) turns twice as far per counted
                // round.
                var speed = RealTime.deltaTime * (360f *2);
                spinnedRounds += speed / 360f;
                transform.Rotate(spinDirection * speed);
            } else {
                // isCompleteFired makes the callback fire once per StartSpinning.
                if(!isCompleteFired) {
                    isCompleteFired = true;
                    isStarted = false;
                    if (onSpinComplete != null) {
                        onSpinComplete();
                    }
                }
            }
        }

    }

    public void StartSpinning() {
        isStarted = true;
        spinnedRounds = 0;
        isCompleteFired = false;
        startQuatenion = transform.localRotation;
    }
    
}
