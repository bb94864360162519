/*
 * Provides the shared base for tower parts. At Start it gathers child sprite renderers, gives each
 * the enemy shader and the tower's mask texture, starts the part deactivated, replays a down
 * animation that was requested earlier and scales the damage of all child triggers. FallDown turns
 * on gravity and sets a target 3.2 units lower. Update then calls EndFallDown once the local y
 * reaches that target, which snaps the part into place and makes it kinematic again. The remaining
 * methods set animator triggers or the shader's hit colour.
 */
using UnityEngine;
using System.Collections.Generic;

public class TowerComponent : DamageScaler
{
    protected float toPosY;
    public TheTower tower;
    public Animator animator;
    public List<Renderer> renderers;
    private bool needDownWhenStart;
    public bool falling;
    protected Color defaultColor = new Color(1f, 1f, 1f, 0);
    string[] takeoffSounds = { "Sounds/SFX/tower_takeoff_01", "Sounds/SFX/tower_takeoff_02" , "Sounds/SFX/tower_takeoff_03"};
    public virtual void Start()
    {   
        // These are appended to any renderers already assigned in the inspector.
        renderers.AddRange(new List<Renderer>(GetComponentsInChildren<SpriteRenderer>()));
        foreach (Renderer renderer in renderers)
        {
            renderer.material.shader = GameManager.instance.enemySpriteShader;
            // Reading renderer.material gives each renderer its own material instance, so these
            // settings are per renderer.
            renderer.material.SetTexture("_MaskTex", tower.textureMask);
            ((SpriteRenderer)renderer).color = defaultColor;
        }
        animator = GetComponent<Animator>();
        // Deactive is virtual, so a subclass's override runs here during Start.
        Deactive();
        // A StartDown made before Start, while animator was still null, only set this flag; the
        // down trigger is played here instead.
        if (needDownWhenStart)
        {
            needDownWhenStart = false;
            StartDown();
        }

        // The true argument includes inactive children, so disabled triggers are scaled as well.
        DamageTrigger[] damageTriggers = GetComponentsInChildren<DamageTrigger>(true);
        foreach (DamageTrigger dmgtrigger in damageTriggers) {
            dmgtrigger.damage *= damageRate;
        }
    }

    // Update is called once per frame
    public virtual void Update()
    {
        // A part without a Rigidbody2D never takes part in the fall logic.
        if (GetComponent<Rigidbody2D>() == null)
        {
            return;
        }
        if (GetComponent<Rigidbody2D>().gravityScale > 0)
        {
            if (transform.localPosition.y <= toPosY)
            {
                EndFallDown();
            }
        }
    }

    public virtual void StartDown()
    {
        if (animator != null)
        {
            animator.SetTrigger("bodyDown");
        }
        else
        {
            needDownWhenStart = true;
        }
    }

    public virtual void PlayFeedbackDown() {
        animator.SetTrigger("feedbackDown");
    }

    public virtual void StartUp()
    {
        SoundManager.Play3dSound(gameObject, takeoffSounds, true, true, 1, false, true, 60, false);
        animator.SetTrigger("bodyUp");
    }

    public virtual void PlayFeedbackUp()
    {
        animator.SetTrigger("feedbackUp");
    }

    public virtual void Vibrate() {
        
        animator.SetTrigger("Vibrate");

    }
    protected void SetHitColor(Color color)
    {
        foreach (Renderer renderer in renderers)
        {
            if (renderer == null) {
                continue;
            }
            renderer.material.SetColor("_HitColor", color);
        }
    }

    public virtual void Active(TowerComponentLevel currentLevel)
    {
        SetHitColor(Color.white);
    }

    public virtual void Deactive()
    {
        SetHitColor(Color.gray);
    }

    public virtual void FallDown()
    {
        GetComponent<Rigidbody2D>().isKinematic = false;
        if (!falling)
        {
            // At local y 6.4 the target becomes 3.2. A second FallDown during the fall lowers the
            // existing target to 0 instead of measuring from the part's current position.
            toPosY = transform.localPosition.y - 3.2f;
        }
        else
        {
            toPosY = toPosY - 3.2f;
        }
        falling = true;
        GetComponent<Rigidbody2D>().gravityScale = 1;
    }

    public virtual void EndFallDown()
    {
        falling = false;
        GetComponent<Rigidbody2D>().gravityScale = 0.0f;
        // This snaps the part to the exact target, with local x and z set to 0.
        transform.localPosition = new Vector3(0, toPosY, 0);
        GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        // Setting the body kinematic stops gravity and collisions from moving it until the next
        // FallDown.
        GetComponent<Rigidbody2D>().isKinematic = true;
    }
}
