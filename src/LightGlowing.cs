/*
 * Cycles a Light between a wait and a glow phase. After blinkWaitTime seconds it spends
 * maxBlinkTime seconds lerping intensity and range from their minimums up to their maximums and
 * back. It then snaps both to the minimums and restarts the countdown.
 */
using UnityEngine;

public class LightGlowing : MonoBehaviour {

    public float blinkWaitTime = 10f;
    /// <summary>
    /// Length in seconds of the glow phase; being private, it is not set from the inspector.
    /// </summary>
    private float maxBlinkTime =4f;
    public float minInt = 0;
    public float maxInt = 1f;
    public float minRange = 0;
    public float maxRange = 1.0f;

    private float time = 0;
    private float timeLine = 0;
    private float timeGlow = 0;
    private float currentBlinkTime;
    private bool growUp = true;

    void Start()
    {
        currentBlinkTime = blinkWaitTime + maxBlinkTime;
    }

    void glow()
    {
		if (Time.time > timeLine + 2f)
		{
			
			if (Time.time > timeLine + 1f)
			{
				
				timeLine = Time.time - 1f;
				timeGlow += Time.deltaTime ;
				gameObject.GetComponent<Light>().intensity = Mathf.Lerp(minInt, maxInt,timeGlow);
				gameObject.GetComponent<Light>().range = Mathf.Lerp(minRange,maxRange, timeGlow);
				time = Random.Range(0.05f, 0.2f);
			}
			if (Time.time > timeLine + 1f)
			{
				
				timeLine = Time.time;
				timeGlow += Time.deltaTime ;
				gameObject.GetComponent<Light>().intensity = Mathf.Lerp( maxInt, minInt, timeGlow);
				gameObject.GetComponent<Light>().range = Mathf.Lerp(maxRange,minRange, timeGlow);
				time = Random.Range(0.05f, 0.2f);
			}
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
			// timeGlow climbs past 2 and then falls. Mathf.Lerp clamps t to 0..1, so over the four
			// seconds the light ramps up for about one second, holds at maximum while timeGlow is
			// between 1 and 2, then ramps back down.
			if (timeGlow < 2f && growUp) {
				timeGlow += Time.deltaTime;
			
			}
			if( timeGlow > 2f)
			{
				growUp = false;
			
			}
			if(!growUp)
			{
				timeGlow -= Time.deltaTime;
			
			}
			gameObject.GetComponent<Light>().intensity = Mathf.Lerp(minInt, maxInt,timeGlow);
			gameObject.GetComponent<Light>().range = Mathf.Lerp(minRange,maxRange, timeGlow);
        }
        else if (currentBlinkTime <= 0)
        {
			// Resetting timeGlow and growUp lets the next glow phase rise from the bottom again.
			timeGlow = 0;
			growUp = true;
            gameObject.GetComponent<Light>().intensity = minInt;
            gameObject.GetComponent<Light>().range = minRange;
            currentBlinkTime = blinkWaitTime + maxBlinkTime;
        }
    }
}
