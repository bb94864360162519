/*
 * A short-lived blast that enables its blow trigger collider after 0.1 seconds and destroys that
 * trigger 0.1 seconds later. When an object named Character enters, it knocks the player character
 * away from the blast.
 */
using UnityEngine;

public class DropBlow : MonoBehaviour
{
    public GameObject blowTrigger;
    public DamageTrigger dmgTrigger;
    private float blowDelay = 0.1f;
    void Start()
    {

    }
    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.name == "Character")
        {
            float dx = transform.position.x - Character.instance.transform.position.x;
            // d points away from the blast: a character right of it (dx < 0) gets 1 and one left
            // of it gets -1. The character is also turned to face the blast.
            int d = dx < 0 ? 1 : -1;
            Vector3 scale = Character.instance.animator.transform.localScale;
            scale.z = -d;
            Character.instance.direction = -d;
            Character.instance.animator.transform.localScale = scale;
            Character.instance.SetKnockBack(10, d, 30f);
        }
    }
    void Update()
    {
        if (blowDelay > 0)
        {
            blowDelay -= Time.deltaTime;
            if (blowDelay <= 0)
            {
                blowTrigger.GetComponent<Collider2D>().enabled = true;
                Destroy(blowTrigger, 0.1f);

            }
        }
    }
}
