/*
 * After startWait, grows the parent's BoxCollider2D sideways by one unit per step, with scaleWait
 * seconds between steps. The offset keeps one edge anchored, and the box extends opposite to
 * scaleRatio's sign.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class colliderScaleHorizontal : MonoBehaviour
{
    public float scaleRatio;
    public float scaleWait;
    public float startWait;
    BoxCollider2D boxScale;
    // Use this for initialization
    void Start()
    {
        boxScale = GetComponentInParent<BoxCollider2D>();
        StartCoroutine(ScaleCollider());
    }
    IEnumerator ScaleCollider()
    {
        yield return new WaitForSeconds(startWait);
        // The loop runs while i < |scaleRatio|, so a ratio of 4 gives three steps, each adding 1
        // to the width.
        for (int i = 1; i < Mathf.Abs(scaleRatio); i++)
        {
            Vector2 vScale = boxScale.size;
            Vector2 vCenter = boxScale.offset;
            vScale = new Vector2(vScale.x + 1, vScale.y);
            // The offset is minus half the width times the sign. With ratio -4 and width 3 it is
            // +1.5, so the box spans 0 to 3 and extends right.
            vCenter = new Vector2(-vScale.x / 2 * Mathf.Abs(scaleRatio) / scaleRatio, 0);
            boxScale.size = vScale;
            boxScale.offset = vCenter;
            yield return new WaitForSeconds(scaleWait);
        }
    }
    // Update is called once per frame
    void Update()
    {

    }
}
