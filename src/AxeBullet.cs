/*
 * Launches a thrown axe along angle at Speed, spins it every frame and destroys it once it falls
 * below y = -3.
 */
using UnityEngine;

public class AxeBullet : MonoBehaviour {
    public float angle;

    float throwTime;
    float updateTime;
    public int direction;
    public float Speed = 8f;
    public float AngularVelocity = -100f;

    private void Start() {
        // Direction acts as a sign: -1 mirrors the sprite horizontally, and Axe also mirrors angle
        // for that case.
        transform.localScale = new Vector3(direction, 1, 1);
        transform.Rotate(new Vector3(0, 0, angle));
        float ySpeed = Mathf.Sin(Mathf.Deg2Rad * angle);
        float xSpeed = Mathf.Cos(Mathf.Deg2Rad * angle);
        GetComponent<Rigidbody2D>().velocity = Speed * new Vector2(xSpeed, ySpeed);
        // Integer Random.Range excludes its maximum, so the spin is -110 to -91 degrees per
        // second, with the sign flipped for direction -1.
        AngularVelocity = (AngularVelocity + Random.Range(-10, 10)) * direction;


    }


    private void Update() {
        if (GetComponent<Rigidbody2D>() == null) {
            return;
        }

        updateTime -= Time.deltaTime;


        transform.Rotate(new Vector3(0, 0, AngularVelocity) * Time.deltaTime);

        if (transform.position.y < -3) {
            Destroy(gameObject);
        }

    }

    void OnTriggerEnter2D(Collider2D collider2D) {

    }
}
