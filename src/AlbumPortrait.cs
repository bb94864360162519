/*
 * A spawned portrait that grows in, flies off the album and bounces around the room until
 * something hits it. Start hides two teleport particle children, starts the grow-in tween and
 * launch velocity through Appear, then enables the collider and drops gravity after half a second.
 * OnTriggerEnter2D handles two separate cases for the same collider. Platform and room-bound boxes
 * reflect the velocity and clamp its speed. A DamageTrigger of team 0 reports the portrait to
 * theAlbum, fades it and destroys it while playImpact shows a lazily created particle.
 */
using System;
using UnityEngine;

public class AlbumPortrait : MonoBehaviour
{
    /// <summary>
    /// Launch speed in Appear and also the lowest speed allowed after a bounce.
    /// </summary>
    private const float Speed = 15;
    private const float DeltaVelocityY = 100;

    public float[] teleportTimer;

    /// <summary>
    /// Set by TheAlbum.SpawnPortraits; while it is null, a team 0 hit is ignored and the portrait
    /// survives.
    /// </summary>
    public TheAlbum theAlbum;

    private float teleportCooldown;
    private bool teleporting;

    private TweenScale tweenScale;

    private bool started = false;

    /// <summary>
    /// Found among the children in Appear; the destroy path adds its fade to this object, so Appear
    /// must have run before any hit.
    /// </summary>
    private RotateAround rotateArround;

    private Vector3 targetPos;

    private int appearDirection = 1;
    /// <summary>
    /// Length in seconds of the grow-in scale tween.
    /// </summary>
    private float appearTime = 1f;

    private GameObject particle_Teleport_from;
    private GameObject particle_Teleport_to;

    /// <summary>
    /// Chooses the impact prefab and sound set the first time playAnimImpact creates the particle;
    /// none logs an error and skips the effect.
    /// </summary>
    public MATERIAL_TYPE materialType;
    /// <summary>
    /// Created on the first impact if the inspector leaves it empty, then reused.
    /// </summary>
    public GameObject particle_Impact;
    /// <summary>
    /// Filled only for flesh, metal and plastic, so other materials play no impact sound.
    /// </summary>
    private string[] impactSounds;
    private Vector3 oldPos;
    private string releaseSound = "Sounds/SFX/album_release_potrait";
    private string teleportSound = "Sounds/SFX/album_portrait_tele";
    private string destroySound = "Sounds/SFX/album_portrait_destroy";
    
    private void Start()
    {
        SoundManager.Play3dSound(gameObject, releaseSound, true, true, 1f,false, true, 60f);

        // Both teleport effects are parented to the portrait so they move with it, drawn at the
        // bullet sorting order and left inactive.
        particle_Teleport_from = gameObject.InstantiatePrefab(Prefabs.instance.particle_Enemy_Teleport, true, true);
        particle_Teleport_from.transform.parent = transform;
        particle_Teleport_from.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
        particle_Teleport_from.SetActive(false);

        particle_Teleport_to = gameObject.InstantiatePrefab(Prefabs.instance.particle_Enemy_Teleport_to, true, true);
        particle_Teleport_to.transform.parent = transform;
        particle_Teleport_to.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
        particle_Teleport_to.SetActive(false);

        tweenScale = this.gameObject.GetComponent<TweenScale>();
        // The finish callback is registered before Appear plays the tween, so it is in place for
        // the first run.
        EventDelegate.Add(tweenScale.onFinished, OnTweenFinish);
        Appear();
        targetPos = GetRandomPosInRoom();

        // For the first 0.5 s the portrait can neither bounce nor be hit, and it moves under
        // whatever gravity scale the body was set up with; after that it flies straight.
        GetComponent<Collider2D>().enabled = false;
        GameManager.instance.StartDelay(0.5f, () => {
            GetComponent<Collider2D>().enabled = true;

            GetComponent<Rigidbody2D>().gravityScale = 0;
        });
    }

    /// <summary>
    /// Searches the rectangle from the world origin to the room's far corner (for example 20 by 12
    /// blocks gives a corner at 20*blockSize, 12*blockSize) for platform colliders.
    /// </summary>
    private Vector3 GetRandomPosInRoom()
    {
        int layermask = 1 << LayerMask.NameToLayer("Flatform") | 1 << LayerMask.NameToLayer("FlatformTrigger");
        Collider2D[] listColliders = Physics2D.OverlapAreaAll(Vector3.zero, new Vector3(Room.instance.roomData.width * Map.blockSize, Room.instance.roomData.height * Map.blockSize),layermask);
        return GetRandomPosOnFlatform(listColliders);
    }

    /// <summary>
    /// Same search, but limited to a circle of radius distance around pos.
    /// </summary>
    private Vector3 GetRandomPositionInRoomFrom(Vector3 pos, float distance)
    {
        int layermask = 1 << LayerMask.NameToLayer("Flatform") | 1 << LayerMask.NameToLayer("FlatformTrigger");
        Collider2D[] listColliders = Physics2D.OverlapCircleAll(pos, distance, layermask);
        return GetRandomPosOnFlatform(listColliders);
    }

    /// <summary>
    /// Every collider on the platform layers must be a BoxCollider2D, because any other type makes
    /// the cast throw.
    /// </summary>
    private Vector3 GetRandomPosOnFlatform(Collider2D[] listColliders)
    {
        // With no platform found, the portrait's own position is returned.
        if (listColliders.Length == 0)
            return transform.position;

        // The integer Range excludes its maximum, so the index lies between 0 and Length-1.
        int randomIndex = UnityEngine.Random.Range(0, listColliders.Length);
        Collider2D collider2D = listColliders[randomIndex];
        BoxCollider2D boxCollider2D = (BoxCollider2D)collider2D;

        // Edges come from position plus offset, plus or minus half the unscaled size, so rotation
        // and scale are ignored; a box at x=10 with size.x=4 gives posX in [8,12].
        float minX = boxCollider2D.transform.position.x + boxCollider2D.offset.x - boxCollider2D.size.x / 2;
        float maxX = boxCollider2D.transform.position.x + boxCollider2D.offset.x + boxCollider2D.size.x / 2;
        float posX = UnityEngine.Random.Range(minX, maxX);

        // The point sits 1.5 units above the top edge; a box at y=5 with size.y=1 gives 5.5+1.5=7.
        float posY = boxCollider2D.transform.position.y + boxCollider2D.offset.y + boxCollider2D.size.y / 2 + 1.5f;

        return new Vector3(posX,posY,0);
    }

    private void UpdateMovement()
    {
    }

    private void Appear()
    {
        tweenScale.enabled = true;
        tweenScale.duration = appearTime;
        tweenScale.PlayForward();
        rotateArround = GetComponentInChildren<RotateAround>();
        rotateArround.enabled = true;

        // The vector is not normalized. With x=0 the speed is 15; with x=0.5 it is (7.5,15), about
        // 16.8; at x=±1 it reaches about 21.2.
        GetComponent<Rigidbody2D>().velocity = (Vector2.right * UnityEngine.Random.Range(-1f, 1f) + Vector2.up) * Speed;
    }

    private void Update()
    {
        if (!started)
            return;
    }

    private void OnTweenFinish()
    {

    }
   
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider == null)
            return;

        // Only box colliders on the platform or room-bound layers cause a bounce; the damage check
        // below runs for any collider.
        if (collider.gameObject.layer == LayerMask.NameToLayer("Flatform") || collider.gameObject.layer == LayerMask.NameToLayer("RoomBounder"))
        {
            if (collider is BoxCollider2D)
            {
                SoundManager.Play3dSound(gameObject, "Sounds/SFX/impact_invulnerable", true, true, 1f, false, true, 10000);
                BoxCollider2D box2D = (BoxCollider2D)collider;

                Vector2 velocity = GetComponent<Rigidbody2D>().velocity;

                // The checks run in order: box above centre, then box below, then box to the left,
                // then box to the right. The first match flips the matching axis and adds up to ±2
                // of jitter on both axes. If the centre lies inside the box on both axes, no
                // branch matches and only the clamping applies.
                if (GetBottomY(box2D) > transform.position.y)
                {
                    velocity = new Vector2(velocity.x, -velocity.y) +new Vector2(UnityEngine.Random.RandomRange(-2f,2f), UnityEngine.Random.RandomRange(-2f,2f));
                }
                else if (GetTopY(box2D) < transform.position.y)
                {
                    velocity = new Vector2(velocity.x, -velocity.y) + new Vector2(UnityEngine.Random.RandomRange(-2f, 2f), UnityEngine.Random.RandomRange(-2f, 2f));
                }
                else if (GetRightX(box2D) < transform.position.x)
                {
                    velocity = new Vector2(-velocity.x, velocity.y) + new Vector2(UnityEngine.Random.RandomRange(-2f, 2f), UnityEngine.Random.RandomRange(-2f, 2f));
                }
                else if (GetLeftX(box2D) > transform.position.x)
                {
                    velocity = new Vector2(-velocity.x, velocity.y) + new Vector2(UnityEngine.Random.RandomRange(-2f, 2f), UnityEngine.Random.RandomRange(-2f, 2f));
                }

                // Speed is clamped to the range 15..17. For example (3,4), speed 5, is scaled by
                // 15/5 to (9,12), and (12,16), speed 20, is scaled by 17/20 to (10.2,13.6).
                if (velocity.magnitude > 17)
                    velocity = velocity * 17 / velocity.magnitude;

                if (velocity.magnitude < Speed)
                    velocity = velocity * Speed / velocity.magnitude;

                GetComponent<Rigidbody2D>().velocity = velocity;
            }
        }
        DamageTrigger triggerhitted = collider.GetComponent<DamageTrigger>();
        if (triggerhitted != null && triggerhitted.teamId == 0)
        {
            if (theAlbum == null)
                return;

            SoundManager.Play3dSound(gameObject, destroySound, true, true, 1f, false, true, 60f);
            // The album is told first so it can reopen once its last portrait is gone. The
            // collider and this script are then disabled so no further triggers arrive, the sprite
            // fades over 0.5 s, and the object is removed after 1 s.
            theAlbum.OnPortraitDestroyed(this);
            GetComponent<Collider2D>().enabled = false;
            enabled = false;
            
            TweenAlphaUnitySprite alphas = rotateArround.gameObject.AddComponent<TweenAlphaUnitySprite>();
            alphas.from = 1;
            alphas.to = 0;
            alphas.duration = 0.5f;

            Destroy(gameObject, 1f);

            // The hitter's position is passed as the point the impact particle should face.
            playAnimImpact(triggerhitted.transform.position);
        }
    }

    /// <summary>
    /// direction is a world point to face, not a direction vector. The particle's look and
    /// placement are redone on each call.
    /// </summary>
    public void playAnimImpact(Vector3 direction)
    {
        if (particle_Impact == null)
        {
            // The error and early return repeat on every call while no particle exists and the
            // material is none.
            if (materialType == MATERIAL_TYPE.none)
            {
                Debug.LogError("Material type is missing: " + gameObject.name);
                return;
            }

            switch (materialType)
            {
                case MATERIAL_TYPE.cotton:
                    particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Cotton, true, true);
                    break;
                case MATERIAL_TYPE.electric:
                    particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Electric, true, true);
                    break;
                case MATERIAL_TYPE.flesh:
                    particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Flesh, true, true);
                    impactSounds = new string[]{ "Sounds/SFX/impact_flesh_1", "Sounds/SFX/impact_flesh_2", "Sounds/SFX/impact_flesh_3"};
                    break;
                case MATERIAL_TYPE.metal:
                    particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Metal, true, true);
                    impactSounds = new string[] { "Sounds/SFX/impact_metal_1", "Sounds/SFX/impact_metal_2", "Sounds/SFX/impact_metal_3" };
                    break;
                case MATERIAL_TYPE.plastic:
                    particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Plastic, true, true);
                    impactSounds = new string[] { "Sounds/SFX/impact_plastic_1", "Sounds/SFX/impact_plastic_2", "Sounds/SFX/impact_plastic_3" };
                    break;
                case MATERIAL_TYPE.shadow:
                    particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Shadow, true, true);
                    break;
                case MATERIAL_TYPE.wood:
                    particle_Impact = gameObject.InstantiatePrefab(Prefabs.instance.particle_Impact_Wood, true, true);
                    break;
            }
            particle_Impact.transform.localRotation = Quaternion.Euler(0, 180, 0);
            particle_Impact.SetSortingOrder(GUIManager.SORTING_ORDER_BULLET);
        }
        particle_Impact.SetActive(true);

        // LookAt points forward at the hitter and the 180° turn reverses it, so -forward points
        // back toward the hitter.
        particle_Impact.transform.LookAt(direction);
        particle_Impact.transform.Rotate(0, 180, 0);

        BoxCollider2D box2d = gameObject.GetComponent<BoxCollider2D>();
        CircleCollider2D circle2d = gameObject.GetComponent<CircleCollider2D>();
        EdgeCollider2D edge2d = gameObject.GetComponent<EdgeCollider2D>();
        PolygonCollider2D poly2d = gameObject.GetComponent<PolygonCollider2D>();

        if (box2d != null)
        {
            particle_Impact.transform.localPosition = new Vector3(box2d.offset.x, box2d.offset.y, 0);
            // The particle is pushed toward the hitter by (width+height)/3; a 3 by 3 box gives 2
            // units.
            particle_Impact.transform.localPosition += -particle_Impact.transform.forward * ((box2d.size.x + box2d.size.y) / 3);
        }

        else if (circle2d != null)
        {
            particle_Impact.transform.localPosition = new Vector3(circle2d.offset.x, circle2d.offset.y, 0);
            // A circle collider pushes it by the radius instead; edge and polygon colliders leave
            // the position as it was.
            particle_Impact.transform.localPosition += -particle_Impact.transform.forward * circle2d.radius;
        }

        else if (edge2d != null)
        {

        }

        else if (poly2d != null)
        {

        }

        particle_Impact.GetComponent<ParticleSystem>().Play();

        // Materials that set no sound array stay silent here.
        if (impactSounds != null)
            SoundManager.Play3dSound(gameObject, impactSounds, true, true, 1f, false, true, 50);
    }

    /// <summary>
    /// The four edge helpers use the same world-space formula as GetRandomPosOnFlatform and also
    /// ignore rotation and scale.
    /// </summary>
    float GetTopY(BoxCollider2D box2D)
    {
        return box2D.transform.position.y + box2D.offset.y + box2D.size.y / 2;
    }

    float GetBottomY(BoxCollider2D box2D)
    {
        return box2D.transform.position.y + box2D.offset.y - box2D.size.y / 2;
    }

    float GetLeftX(BoxCollider2D box2D)
    {
        return box2D.transform.position.x + box2D.offset.x - box2D.size.x / 2;
    }

    float GetRightX(BoxCollider2D box2D)
    {
        return box2D.transform.position.x + box2D.offset.x + box2D.size.x / 2;
    }
}
