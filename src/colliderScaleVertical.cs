/*
 * A fire column whose parent BoxCollider2D grows upward from its base. Play starts the child
 * particles, enables the box and lets Update raise its height at scaleSpeed per second until it
 * reaches scaleRatio. Reset drops the height back to 0.1, disables the box and stops the
 * particles. InfernoTop calls Play and Reset from its Active and Deactive.
 */
using UnityEngine;

public class colliderScaleVertical : MonoBehaviour
{
    public float scaleRatio;
    public float scaleWait;
    public float startWait;
    BoxCollider2D boxScale;
    ParticleSystem particleSystem;
    bool startScale;
    public float scaleSpeed = 10;
    float high;
    // Use this for initialization
    void Start()
    {
        boxScale = GetComponentInParent<BoxCollider2D>();
        particleSystem = GetComponentInChildren<ParticleSystem>();
        // boxScale must be found first, because SetFireHigh writes to it.
        SetFireHigh(0.1f);
    }
    void OnEnable()
    {

    }
    public void Play()
    {
        if (particleSystem != null)
        {
            particleSystem.Play(true);
        }
        if (boxScale != null)
        {
            boxScale.enabled = true;
        }
        startScale = true;
    }
    public void Reset()
    {
        if (boxScale != null)
        {
            SetFireHigh(0.1f);
            boxScale.enabled = false;
        }
        if (particleSystem != null)
        {
            particleSystem.Stop();
        }
        startScale = false;
    }
    void SetFireHigh(float high)
    {
        this.high = high;
        boxScale.size = new Vector2(boxScale.size.x, high);
        // An offset of half the height keeps the bottom edge at local y 0 while the top rises.
        boxScale.offset = new Vector2(boxScale.offset.x, high / 2);
    }
    // Update is called once per frame
    void Update()
    {
        // The height can overshoot scaleRatio by up to one frame's step, e.g. 0.5 at a speed of 10
        // with a 0.05 s frame.
        if (startScale && high < scaleRatio)
        {
            SetFireHigh(high + scaleSpeed * Time.deltaTime);
        }
    }
}
