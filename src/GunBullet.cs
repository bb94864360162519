/*
 * Bullet that, after the base update, turns its transform to face its Rigidbody2D velocity, and
 * does nothing once that body has been removed.
 */
using UnityEngine;

public class GunBullet : Bullet {
    public void UpdateRotatiron(float roration)
    {
        transform.transform.localRotation = Quaternion.EulerAngles(new Vector3(0, 0, roration));
    }

    public override void Update()
    {
        if (GetComponent<Rigidbody2D>() == null)
        {
            return; 
        }
        base.Update();
        
        var angle = Mathf.Atan2(GetComponent<Rigidbody2D>().velocity.y, GetComponent<Rigidbody2D>().velocity.x);
        UpdateRotatiron(angle);
    }
}
