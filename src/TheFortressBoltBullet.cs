/*
 * Draws one bolt from its spawn point to targetPos. The Rigidbody2D and Collider2D are removed
 * after 0.1 s and the object after 0.2 s, while Update points and stretches the particle system at
 * the target each frame.
 */
using UnityEngine;

public class TheFortressBoltBullet : MonoBehaviour
{
    public ParticleSystem particle;
    public GameObject particleImpact;
    DamageTrigger damageTrigger;
    public Vector3 delta;

    public Vector3 targetPos;

    ParticleSystemRenderer particleRenderer;

	void Start()
	{
        damageTrigger = GetComponentInChildren<DamageTrigger>();
        particleRenderer = particle.GetComponent<Renderer>() as ParticleSystemRenderer;
        Destroy(GetComponent<Rigidbody2D>(), 0.1f);
        Destroy(GetComponent<Collider2D>(), 0.1f);
        Destroy(gameObject, 0.2f);
	}

	void Update()
    {
        particle.transform.LookAt(targetPos);
        particle.transform.Rotate(new Vector3(180, 0, 0));
        // Stretches the particles to reach the target: a distance of 6 with a startSize of 2 gives
        // 6 / 2 * 1.2 = 3.6.
        particleRenderer.lengthScale = Vector3.Distance(particle.transform.position, targetPos) / particle.startSize * 1.2f;
        particleImpact.gameObject.transform.position = targetPos;
    }
}
