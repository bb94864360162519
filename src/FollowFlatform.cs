/*
 * Each frame, sets the y of every listed object to 0.1 above the top edge of box2D, which keeps
 * the objects riding on the platform; x and z are left alone and null entries are skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class FollowFlatform : MonoBehaviour
{
    public List<GameObject> followObjects;
    public BoxCollider2D box2D;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        foreach (var item in followObjects)
        {
            if (item != null)
            {
                // The top edge is the collider's world y plus its offset plus half its height; the
                // transform's scale is not applied.
                float y = box2D.transform.position.y + box2D.offset.y + box2D.size.y / 2;
                Vector3 pos = item.transform.position;
                pos.y = y + 0.1f;
                item.transform.position = pos;
            }
        }
    }
}
