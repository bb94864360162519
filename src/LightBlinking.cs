/*
 * Cycles a Light by waiting blinkWaitTime seconds, then flickering for maxBlinkTime seconds with
 * random intensity and range at random 0.05 to 0.2 second gaps. It then resets both to the
 * midpoint of their limits and starts again.
 */
using UnityEngine;

public class LightBlinking: MonoBehaviour {

    public float blinkWaitTime = 5f;
    public float maxBlinkTime = 1f;
    public float minInt = 0;
    public float maxInt = 1f;
    public float minRange = 0;
    public float maxRange = 1.0f;

    private float time = 0;
    private float timeLine = 0;
    private float currentBlinkTime;

    void Start()
    {
        // One countdown covers wait and flicker; e.g. 5 + 1 = 6 counts down, flickering from 1 to
        // 0.
        currentBlinkTime = blinkWaitTime + maxBlinkTime;
    }

    void blink()
    {
        // time is the gap drawn at the last change, so a new value comes only after it passes.
        if (Time.time > timeLine + time)
        {

            timeLine = Time.time;
            gameObject.GetComponent<Light>().intensity = Random.Range(minInt, maxInt);
            gameObject.GetComponent<Light>().range = Random.Range(minRange, maxRange);
            time = Random.Range(0.05f, 0.2f);
        }
    }

    void Update()
    {
        if (currentBlinkTime > maxBlinkTime)
        {
            currentBlinkTime -= Time.deltaTime;
        }
        else if (currentBlinkTime > 0 && currentBlinkTime <= maxBlinkTime)
        {
            currentBlinkTime -= Time.deltaTime;
            blink();
        }
        else if (currentBlinkTime <= 0)
        {
            gameObject.GetComponent<Light>().intensity = (minInt + maxInt) / 2;
            gameObject.GetComponent<Light>().range = (minRange + maxRange) / 2;
            currentBlinkTime = blinkWaitTime + maxBlinkTime;
        }
    }

}
