/*
 * Scales the item down with its distance from local y 0: y = 50 or -50 gives scale 0.5.
 */
using UnityEngine;

public class SlotsItem : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    
    }
    
    void Update()
    {
        float scale = 1 - Mathf.Abs(transform.localPosition.y/100);

        transform.localScale = Vector3.one * scale;
    }
}
