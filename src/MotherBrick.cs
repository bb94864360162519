/*
 * On spawn, a brick plays one of three sounds, tweens upward by a random 12 to 14 units and shows
 * at half opacity. After StartDrop turns on gravity and restores full opacity, touching a platform
 * or character layer replaces it with an impact object and a tumble sound.
 */
using UnityEngine;

public class MotherBrick : MonoBehaviour {
    public GameObject impackObj;
    private string[] brickSounds = {"Sounds/SFX/mother_brick_01", "Sounds/SFX/mother_brick_02", "Sounds/SFX/mother_brick_03"};

    void Start() {
        // sounds
        SoundManager.Play3dSound(gameObject,brickSounds);
        TweenPosition tween = GetComponent<TweenPosition>();
        tween.from = transform.localPosition;
        tween.to = transform.localPosition + Vector3.up*Random.Range(12f,14f);
        tween.enabled = true;
        GetComponentInChildren<SpriteRenderer>().color = new Color(1,1,1,.5f);
    }

    void Update() {
    }

    public void StartDrop() {
        GetComponent<Rigidbody2D>().gravityScale = 1;
        GetComponentInChildren<SpriteRenderer>().color = new Color(1,1,1,1);
    }

    void Explode() {
        GameObject obj = Instantiate(impackObj) as GameObject;
        obj.transform.parent = GameManager.instance.bulletsGroup;
        obj.transform.position = transform.position;
        Destroy(gameObject);
        // The impact's collider is removed after 0.1 seconds, so it can only register contacts
        // right at landing; the whole impact object goes after 2 seconds.
        Destroy(obj.GetComponent<Collider2D>(),0.1f);
        Destroy(obj,2);

        // sounds
        SoundManager.Play3dSound(obj,"Sounds/SFX/monster_tumble");
    }

    void OnTriggerEnter2D(Collider2D collider2D) {
        // Gravity scale zero means StartDrop has not run yet, so contacts during the rising tween
        // are ignored.
        if (GetComponent<Rigidbody2D>().gravityScale == 0) {
            return;
        }
        if (collider2D.gameObject.layer == LayerMask.NameToLayer("Flatform") || 
            collider2D.gameObject.layer == LayerMask.NameToLayer("Character")) {
            Explode();
        }
    }
}
