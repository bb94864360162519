/*
 * Animates a beam that follows spawnPos, grows, sweeps and then destroys itself. After prepareTime
 * the length grows by length per second, reaching full length about one second later. After
 * rotateDelayTime the angle turns at angleVelocity degrees per second. liveTime counts down and
 * removes the object when it runs out. SetLength keeps the particle stretch and the box collider
 * matched to the current length.
 */
using UnityEngine;

public class HeroLazerBeam : MonoBehaviour {

    public ParticleSystem particleSystem;
    public BoxCollider2D boxCollider;

    public float offsetAngle;
    public int direction = 1;           //1 - lazer nhin qua trai, -1: lazer nhinh qua phai

    
    float time;

    public float length;

    private Vector3 targetPos;

    public float startAngle;
    public float endAngle;
    public float rotateDelayTime;
    public float angleVelocity;
    public float liveTime = 3;
    public float prepareTime = 0.5f;

    public float angle;
    float currentLength;

    ParticleSystemRenderer particleRenderer;

    public Transform spawnPos;

    // Use this for initialization
    void Start () {
        time = 0;
        angle = startAngle;
        SetAngle(angle);
        particleRenderer = (particleSystem.GetComponent<Renderer>() as ParticleSystemRenderer);
        boxCollider = GetComponent<Collider2D>() as BoxCollider2D;
        SetLength(0);
    }

    void SetLength(float length)
    {
        currentLength = length;
        // The particle stretch scales with length over start size, times 1.2. Example: length 10
        // and startSize 2 give a lengthScale of 6.
        particleRenderer.lengthScale = currentLength / particleSystem.startSize * 1.2f;
        boxCollider.size = new Vector2(length, 1);
        // The collider is offset by half its length, so it starts at the pivot and extends along
        // local x.
        boxCollider.offset = new Vector2(length / 2, 0);
    }

    void SetAngle(float angle)
    {
        if(direction == 1) {
            transform.rotation = Quaternion.Euler(new Vector3(0, 0, -angle + offsetAngle + 90));
        }
        else {
            // For direction -1 the angle term is mirrored around 90 degrees. Example: angle 30
            // with offset 0 gives 120 here, against 60 for direction 1.
            transform.rotation = Quaternion.Euler(new Vector3(0, 0, (-angle + offsetAngle) * direction + 90));
        }
        
    }

    // Update is called once per frame
    void Update () {
        if (spawnPos!=null)
        {
            transform.position = spawnPos.position;
        }
        time += Time.deltaTime;
        if(time >= prepareTime) {
            if (currentLength < length)
            {
                // Growth stops once currentLength reaches length, though the last step can
                // overshoot slightly.
                SetLength(currentLength + length * Time.deltaTime);
            }

        }
        if (time >= rotateDelayTime)
        {
            angle += angleVelocity * Time.deltaTime;
        }
        SetAngle(angle);
        // liveTime itself is decremented, so the inspector value is used up.
        if(liveTime > 0) {
            liveTime -= Time.deltaTime;
        }
        else {
            Destroy(gameObject);
        }
	}
}
