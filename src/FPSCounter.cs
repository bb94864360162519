using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    public UILabel guiText;

    private float time;
    private int count;

    // Use this for initialization
    void Start()
    {
        time = 1.0f; // init to 1 so first range check will happen after first second
    }

    // Update is called once per frame
    void Update()
    {
        time -= Time.deltaTime;
        // count holds the frames rendered in the current one-second window.
        count++;
   
        if (time <= 0)
        {
            // Shows the frame count beside the display refresh rate for comparison.
            guiText.text =  " FPS: "+count+ " ("+Screen.currentResolution.refreshRate+")";

            // reset all timers
            time = 1;
            count = 0;
        }
    }
}
