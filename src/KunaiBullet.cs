/*
 * Launches horizontally at SpeedMax along direction, then in FixedUpdate slows by 5 units per
 * second each second until at or just under Speed, keeping the transform turned along the
 * velocity. Touching Flatform or RoomBounder removes its physics so it sticks and removes it after
 * one second; OnCollissHitbox stops it and removes it after 0.05 seconds.
 */
using UnityEngine;
using System.Collections;

public class KunaiBullet : MonoBehaviour
{
    public int direction;
    private float throwTime;
    private float updateTime;
    private float speed;
    public float Speed = 15f;
    public float SpeedMax = 20f;
    // Use this for initialization
    void Start()
    {
        speed = SpeedMax;
        // direction comes from Kunai.Use; a value of 0 would leave the kunai at rest.
        GetComponent<Rigidbody2D>().velocity = SpeedMax * new Vector2(direction, 0);
        UpdateRotatiron();
    }

    public void UpdateRotatiron()
    {
        float angle = Mathf.Atan2(GetComponent<Rigidbody2D>().velocity.y, GetComponent<Rigidbody2D>().velocity.x);
        transform.transform.localRotation = Quaternion.EulerAngles(new Vector3(0, 0, angle));
    }
    void Update()
    {
        if (GetComponent<Rigidbody2D>() == null)
        {
            return;
        }
        updateTime -= Time.deltaTime;
        UpdateRotatiron();
    }

    void FixedUpdate()
    {
        if (GetComponent<Rigidbody2D>() == null)
        {
            return;
        }
        // With the defaults 20 and 15 the slowdown lasts about one second. Only the speed is
        // rescaled, so the current direction of travel is kept.
        if (speed > Speed)
        {
            speed -= 5 * Time.fixedDeltaTime;
            GetComponent<Rigidbody2D>().velocity = speed * GetComponent<Rigidbody2D>().velocity.normalized;
        }
    }

    void OnTriggerEnter2D(Collider2D collider2D)
    {
        if (collider2D.gameObject.layer == LayerMask.NameToLayer("Flatform") || collider2D.gameObject.layer == LayerMask.NameToLayer("RoomBounder"))
        {
            Destroy(GetComponent<Rigidbody2D>());
            Destroy(GetComponent<Collider2D>());
            Destroy(gameObject, 1f);
        }
    }

    IEnumerator EnableTrigger()
    {
        transform.FindChild("Collider").GetComponent<BoxCollider2D>().enabled = true;
        yield return new WaitForSeconds(0.1f);
    }

    public void OnCollissHitbox()
    {
        GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Destroy(gameObject, 0.05f);
    }
}
