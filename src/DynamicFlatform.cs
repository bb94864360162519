/*
 * Drives one platform whose behaviour is chosen by type. Horizontal and Vertical ping-pong between
 * startPos and endPos, and Circle orbits centerPos. DropSpike falls when the Character is beneath
 * it and then climbs back, while Drop shakes, falls and respawns once activeDrop is set. Breakabe
 * gains health, a trigger hit box and break handling. Start reads settings from the optional JSON
 * data or from Inspector fields, FixedUpdate advances movement each physics step, and Update hides
 * a ghost platform while its GhostControl child lists any light.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using LitJson;


public class DynamicFlatform : MonoBehaviour
{
    public FlatformType type;
    public int moveDistance = 0;
    public int deltaPosStart = 0;
    public int direction = 1;
    public float moveSpeed = 0.0f;
    public static float BREAKABLE_FLATFORM_HEALTH = 100.0f;
    public string spritePath;
    private bool canMove = false;
    public Vector3 startPos;
    public Vector3 endPos;

    /// <summary>
    /// DropSpike uses dropTime as a delay in seconds before falling; Drop treats it, and
    /// respawnDropTime, as absolute Time.time deadlines.
    /// </summary>
    public float dropTime;
    private float dropTimer;
    public bool activeDrop;
    public float respawnDropTime;
    /// <summary>
    /// Length of one Drop fall phase in seconds; respawnDropTime is set to Time.time plus this
    /// value.
    /// </summary>
    public float RespawnDropTime = 5;
    /// <summary>
    /// DropSpike starts each fall at 10 units per second downward, while Drop starts from rest.
    /// </summary>
    private Vector3 startVelocity = new Vector3(0, -10, 0);
    private float dropChildY = 0;

    public float recoverDelay = 1;
    private float recoverTimer;
    private bool recoverDrop;
    public float recoverSpeed = 3;

    private float leftX = 0;
    private float rightX = 0;
    private float bottomY = 0;
    BoxCollider2D boxCollider;

    //DropSpike

    public float dropLength;
    public Transform wallTrail;

    public bool activeGhosh;

    public Vector3 centerPos = new Vector3();
    public float radius;
    public float startAngle = 0;
    float currentAngle;
    public float rotateSpeed;

    public float velocityX = 0;

    bool started = false;

    public JsonData data;
    public bool isGhost;

    Vector3 velocity = Vector3.zero;
    public List<LightObject> lights = new List<LightObject>();

    ArrayList collissBoxs = new ArrayList();

    GhostControl ghostControl;

    /// <summary>
    /// Seconds of ghost fade per unit of alpha change, used by SetActiveGhosh.
    /// </summary>
    float activeGhostDelay = 0.25f;


    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {           
        started = true;
        boxCollider = this.transform.GetComponent<BoxCollider2D>();
        // Every JSON key below is read without a presence check, and numbers are cast through
        // double, which LitJson allows only for values stored as doubles.
        if (data != null) {
            isGhost = data["isGhost"].ToBool();
        }

        canMove = (type == FlatformType.Horizontal) ||
                    (type == FlatformType.Vertical) ||
                    (type == FlatformType.Circle);

        if (type == FlatformType.Horizontal || type == FlatformType.Vertical)
        {
            if (data == null) {
                startPos = transform.position;
                // Example: moveDistance -4 puts endPos 4 units left (or down) and sets direction
                // to -1; deltaPosStart 1 then shifts the start one unit that same way.
                endPos = transform.position + ((type == FlatformType.Horizontal) ? Vector3.right : Vector3.up) * moveDistance;

                direction = moveDistance > 0 ? 1 : -1;
                transform.position = (startPos + ((type == FlatformType.Horizontal) ? Vector3.right : Vector3.up) * deltaPosStart * direction);
            }
            else {
                // With data, direction is taken as stored rather than derived. startPos and endPos
                // are single coordinates on the movement axis, while the other axis keeps the
                // current position and z becomes 0.
                direction = (int)data["direction"];
                moveSpeed = (float)(double)data["moveSpeed"];
                var sPos = (float)(double)data["startPos"];
                var ePos = (float)(double)data["endPos"];

                if (type == FlatformType.Horizontal) {
                    startPos = new Vector3(sPos, transform.position.y, 0);
                    endPos = new Vector3(ePos, transform.position.y, 0);
                }
                else {
                    startPos = new Vector3(transform.position.x,sPos, 0);
                    endPos = new Vector3(transform.position.x,ePos, 0);
                }
            }
        }
        else if (type == FlatformType.Circle)
        {
            // The placed position becomes the orbit centre, and UpdateRotatePos immediately moves
            // the platform radius units away at startAngle.
            centerPos = transform.position;
            currentAngle = startAngle;
            UpdateRotatePos(currentAngle);
        }
        else if (type == FlatformType.DropSpike)
        {
            // Child sprites named with "square" are removed outside the level editor, here and for
            // WallSpike objects below.
            if (!GameManager.instance.levelEditor)
            {
                ClearSquares(transform);
            }

            //Destroy automatic render spike
            if (this.GetComponentInChildren<DamageTrigger>() != null)
            {
                DamageTrigger damageTrigger = this.GetComponentInChildren<DamageTrigger>();
                if (damageTrigger.GetComponent<SpriteRenderer>() != null)
                {
                    Destroy(damageTrigger.GetComponent<SpriteRenderer>());
                }
            }

            if (data == null) {
                startPos = transform.position;
                var trigger = wallTrail.FindChild ("trigger");
                var scale = trigger.localScale;
                scale.y = dropLength;
                trigger.localScale = scale;
            }
            else {
                // startPos is stored as "x,y" text and parsed with the invariant culture.
                startPos = ParsePosition((string)data["startPos"]);
                transform.position = startPos;
                var trigger = wallTrail.FindChild ("trigger");
                var scale = trigger.localScale;
                dropLength = (float)(double)data["dropLength"];
                scale.y = dropLength;
                trigger.localScale = scale;
                recoverSpeed = (float)(double)data["recoverSpeed"];
                recoverDelay = (float)(double)data["recoverDelay"];
                dropTime = (float)(double)data["dropTime"];
            }

            // wallTrail is raised one unit; UpdateDropSpike keeps its local y at the fallen
            // distance plus this same 1.
            wallTrail.position += Vector3.up;
            wallTrail.GetComponentInChildren<SpriteRenderer>().sortingOrder = -1499;
            this.velocity = startVelocity;
            this.dropTimer = dropTime;

            // The detection bounds are measured once, at the resting position, so the Character
            // zone in UpdateDropSpike does not follow the spike as it falls.
            bottomY = GetBottomY(boxCollider);
            leftX = GetLeftX(boxCollider);
            rightX = GetRightX(boxCollider);
        }
        else if (type == FlatformType.Ghost)
        {
            gameObject.AddComponent<TweenAlphaUnitySprite>();
        }
        else if (type == FlatformType.Breakabe)
        {
            BreakableFlatform breakableFlatform = gameObject.AddComponent<BreakableFlatform>();
            LifeUnit lifeUnit = gameObject.AddComponent<LifeUnit>();
            lifeUnit.healthMax = BREAKABLE_FLATFORM_HEALTH;
            lifeUnit.health = BREAKABLE_FLATFORM_HEALTH;
            lifeUnit.teamId = 1; //Enemies
            lifeUnit.createDiedParticle = false;

            GameObject childGroup = new GameObject();
            childGroup.transform.parent = gameObject.transform;
            // The child sits at the collider offset and carries a trigger copy of the collider
            // size for the HitBox.
            childGroup.transform.localPosition = boxCollider.offset;

            BoxCollider2D clone = childGroup.AddComponent<BoxCollider2D>();
            clone.size = this.boxCollider.size;
            clone.isTrigger = true;

            HitBox hitBox = childGroup.AddComponent<HitBox>();

            // The first theme of the current room sets the hit material: "D" gives metal, while
            // anything else or an empty list leaves wood.
            string[] themes = ConfigManager.RoomGenConfig["rooms"][Room.instance.roomData.name]["themes"].ToArrayString();
            hitBox.materialType = MATERIAL_TYPE.wood;
            if (themes.Length > 0 && themes[0] == "D")
            {
                hitBox.materialType = MATERIAL_TYPE.metal;
            }
        
            if (data != null) {
                var sp = (string)data["spritePath"];
                spritePath = sp;
                var health = data["health"].ToFloat();
                // The stored health is applied 0.01 s later through StartDelay, and skipped if
                // lifeUnit no longer exists by then.
                GameManager.instance.StartDelay (0.01f, () => {
                    if (lifeUnit != null) {
                        lifeUnit.SetHealth (health);
                    }
                });
            }
        }
        else if (type == FlatformType.Drop)
        {
            if (data == null) {
                startPos = transform.position;
            }
            else
            {
                var spos = (float)(double)data["startPos"];
                dropTime = (float)(double)data["dropTime"];
                respawnDropTime = (float)(double)data["respawnDropTime"];

                var pos = transform.position;
                pos.y = spos;
                startPos = pos;
                transform.position = startPos;
                UpdateDrop();
            }

        }

        //Integrating
        if (this.name.Contains("WallSpike"))
        {
            // Any object whose name contains "WallSpike", whatever its type, gets the wall spike
            // sprite placed at its collider offset.
            var wallSpikePre = Resources.Load<GameObject>("Environments/PuzzlePlatform/WallSpikeSprite");
            if (wallSpikePre == null)
            {
                Debug.LogError("Missing prefab WallSpike");
            }
            else
            {
                var wallSpikeSprite = Instantiate(wallSpikePre) as GameObject;
                wallSpikeSprite.transform.parent = transform;
                wallSpikeSprite.transform.localPosition = boxCollider.offset;
                wallSpikeSprite.transform.localScale = Vector3.one;

                if (!GameManager.instance.levelEditor)
                {
                    ClearSquares(transform);
                }
            }
        }

        //Ghost control

        if (isGhost)
        {

            // The GhostControl child copies this collider's size and offset so its area matches
            // the platform; ghostControl stays null if the prefab is missing.
            var ghostControlPrefab = Resources.Load<GameObject>("Environments/GhostControl");
            if (ghostControlPrefab == null)
            {
                Debug.LogError("Missing prefab GhostControl in Environments");
            }
            else
            {
                var ghostControlObject = Instantiate(ghostControlPrefab) as GameObject;
                ghostControlObject.transform.parent = transform;
                ghostControlObject.transform.localPosition = Vector3.zero;
                ghostControlObject.transform.localScale = Vector3.one;
                ghostControl = ghostControlObject.GetComponent<GhostControl>();

                var gBoxCollider = ghostControlObject.GetComponent<BoxCollider2D>();
                gBoxCollider.size = boxCollider.size;
                gBoxCollider.offset = boxCollider.offset;
            }

            gameObject.AddComponent<TweenAlphaUnitySprite>();
            // started is already true here, so this call applies the initial state: collider on or
            // off, and a fade toward alpha 1 or 0.
            SetActiveGhosh(activeGhosh);
        }
    }

    void ClearSquares(Transform objTrans)
    {
        // objTrans itself is included when it has a SpriteRenderer, so the root is destroyed too
        // if its own name contains "square".
        var squares = objTrans.GetComponentsInChildren<SpriteRenderer>();
        foreach (var square in squares)
        {
            if (square.gameObject.name.Contains("square"))
            {
                Destroy(square.gameObject);
            }
        }
    }

    void UpdateRotatePos(float angle) {
        var sinAngle = Mathf.Sin(angle * Mathf.Deg2Rad);
        var cosAngle = Mathf.Cos(angle * Mathf.Deg2Rad);
        // This is rotateSpeed times cos(angle + 90°) in radians, i.e. -rotateSpeed·sin(angle);
        // radius and direction are not included. Example: rotateSpeed 90 at angle 90 gives about
        // -1.57.
        velocityX = (rotateSpeed * Mathf.Deg2Rad * Mathf.Cos((angle + 90)*  Mathf.Deg2Rad) );

        var offsetPos = new Vector3(cosAngle,sinAngle,0);
        // (cos, sin) already has length 1, so this only scales it to radius; angle 0 puts the
        // platform radius units right of centerPos.
        offsetPos = offsetPos.normalized * radius;
        transform.position = centerPos + offsetPos;
    }

    public void SetActiveGhosh(bool active)
    {
        // Calls made before Start are ignored and do not store the flag.
        if (!started) {
            return;
        }
        activeGhosh = active;

        GetComponent<Collider2D>().enabled = activeGhosh;

        if (activeGhosh)
        {

            activeGhostDelay = 0.25f;
        }

        if (transform == null)
        {
            return;
        }

        var renderer = gameObject.GetComponent<SpriteRenderer>();
        var tween = gameObject.GetComponent<TweenAlphaUnitySprite>();

        if (renderer == null)
        {
            return;
        }

        tween.from = renderer.color.a;
        tween.to = activeGhosh ? 1 : 0;
        // Fade length is the alpha distance times activeGhostDelay, so alpha 0.4 to 1 takes 0.6 ×
        // 0.25 = 0.15 s. The tween must already exist; Start adds it for ghost and Ghost-type
        // platforms.
        tween.duration = Mathf.Abs(tween.to - tween.from) / 1 * activeGhostDelay;
        tween.ResetToBeginning();
        tween.PlayForward();
    }



    void FixedUpdate()
    {
        transform.position = transform.position;

        // At most one mover runs per step; Ghost and Breakabe types have none here.
        if (type == FlatformType.Horizontal)
            UpdateMoveHorizontal();

        if (type == FlatformType.Vertical)
            UpdateMoveVertical();

        if (type == FlatformType.DropSpike)
            UpdateDropSpike();

        if (type == FlatformType.Drop)
            UpdateDrop();

        if (type == FlatformType.Circle)
            UpdateMoveCircle();

    }

    void UpdateMoveCircle()
    {
        // Advances rotateSpeed degrees per second, turning clockwise when direction is -1.
        currentAngle += rotateSpeed * direction * Time.fixedDeltaTime;
        UpdateRotatePos(currentAngle);
    }

    bool CheckGrounded() {
        
        int layerBed = 1 << LayerMask.NameToLayer ("Flatform") | 1 << LayerMask.NameToLayer("RoomBounder") | 1 << LayerMask.NameToLayer("FlatformTrigger");

        var pos = new Vector2(transform.position.x + boxCollider.offset.x, transform.position.y + boxCollider.offset.y);

        // Sweeps a box 90% of the collider's width and 1 unit tall downward 2 units across the
        // Flatform, RoomBounder and FlatformTrigger layers.
        RaycastHit2D[] hit = Physics2D.BoxCastAll(pos,new Vector2(boxCollider.size.x * 0.9f,1.0f),0f,-Vector2.up,2.0f,layerBed);

        if (hit.Length > 0) {
            Collider2D collider = null;
            for (int i = 0; i < hit.Length; i ++) {
                // Hits named with "DropSpike" are skipped; of the rest, the last one in the hit
                // array is kept.
                if (!hit[i].collider.name.Contains("DropSpike")) {
                    collider = hit[i].collider;
                }
            }
            if (collider != null) {
                if (collider is BoxCollider2D) {
                    BoxCollider2D temp = (BoxCollider2D)collider;

                    float topYOfObj = GetTopY(temp);
                    float bottomYOfBoxCollider = GetBottomY(boxCollider);
                    // Counts as landed when the other top is within 0.2 of this bottom or above
                    // it: top 3.0 and bottom 3.15 gives 3.2 > 3.15, true.
                    if (topYOfObj + 0.2f > bottomYOfBoxCollider) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    void UpdateDropSpike()
    {
        if(!activeDrop && !recoverDrop)
        {
            // Fires when the Character is inside the cached x bounds and in a band below the
            // spike; with bottomY 10 and dropLength 5, that is y between 2.4 and 10.
            if (Character.instance.transform.position.x > leftX && Character.instance.transform.position.x < rightX &&
                Character.instance.transform.position.y < bottomY && Character.instance.transform.position.y > bottomY - dropLength - 2.6f)
            {
                activeDrop = true;
            }
        }

        if(activeDrop)
        {

            if (dropTimer > 0)
            {
                // Time.deltaTime inside FixedUpdate equals the fixed step, so this waits dropTime
                // seconds of physics time.
                dropTimer -= Time.deltaTime;
                return;
            }

            // Gravity's magnitude adds downward speed each step on top of startVelocity.
            velocity += (Vector3.down * -Physics2D.gravity.y * Time.fixedDeltaTime);
            transform.position += velocity * Time.fixedDeltaTime;

            wallTrail.localPosition = Vector3.up*(startPos.y - transform.position.y + 1);
            // The fall ends on landing or once it has travelled dropLength from startPos,
            // whichever comes first.
            if (CheckGrounded() || Vector3.Distance(startPos,transform.position) >= dropLength)
            {
                activeDrop = false;
                recoverDrop = true;
                // The recovery wait restarts from recoverDelay on each landing.
                recoverTimer = recoverDelay;
            }
        }

        //Recover position
        if (recoverDrop) {
            if (recoverTimer > 0) {
                recoverTimer -= Time.deltaTime;
            }
            else {
                // Climbs at recoverSpeed until at or above startPos.y, then re-arms the delay and
                // starting velocity for the next fall.
                if (transform.position.y < startPos.y) {
                    transform.position += Vector3.up * recoverSpeed * Time.fixedDeltaTime;
                    wallTrail.localPosition = Vector3.up*(startPos.y - transform.position.y + 1);
                }
                else {
                    recoverDrop = false;
                    dropTimer = dropTime;
                    velocity = startVelocity;
                }
                
            }

        }

    }

    void UpdateDrop()
    {

        if (activeDrop)
        {
            // The first step after activation finds the old deadline passed, sets new ones and
            // returns. Activated at t = 10 with RespawnDropTime 5, the platform shakes until 10.5,
            // falls until 15, then respawns.
            if (respawnDropTime < Time.time)
            {
                respawnDropTime = Time.time + RespawnDropTime;

                if (dropTime < Time.time)
                {
                    dropTime = Time.time + 0.5f;
                }

                return;
            }

            if (Time.time < dropTime)
            {
                ShakePosition(0.055f);
                return;
            }

            // The collider is off for the fall; RespawnDrop turns it back on.
            if (!!GetComponent<Collider2D>())
            {
                GetComponent<Collider2D>().enabled = false;
            }

            // velocity starts at zero here, because RespawnDrop resets it, and grows by gravity's
            // magnitude each step.
            velocity += (Vector3.down * -Physics2D.gravity.y * Time.fixedDeltaTime);
            transform.position += velocity * Time.fixedDeltaTime;

            if (Time.time >= respawnDropTime)
                RespawnDrop();
        }
    }

    void RespawnDrop()
    {
        activeDrop = false;
        velocity = Vector3.zero;

        // Fades the platform in over 0.25 s at startPos, then removes the tween when it finishes,
        // so the next respawn adds a fresh one.
        var tw = gameObject.GetOrAddComponent<TweenAlphaGameObject>();
        tw.duration = 0.25f;
        tw.from = 0;
        tw.to = 1;
        tw.ResetToBeginning();
        tw.PlayForward();
        EventDelegate.Add(tw.onFinished, () =>
            {
                Destroy(tw);
            });
        transform.position = startPos;

        GetComponent<Collider2D>().enabled = true;
    }



    void UpdateMoveVertical()
    {
        velocity = direction * moveSpeed * Vector3.up;

        Vector3 posUpdate = transform.position + velocity * Time.fixedDeltaTime;
        // When a step would pass the upper or lower bound, the platform holds its position for
        // that step and reverses, so it never moves past a bound.
        if (direction == 1)
        {
            if (posUpdate.y > Mathf.Max(startPos.y, endPos.y))
            {
                posUpdate = transform.position;
                direction = -direction;
            }
        }
        else
        {
            if (posUpdate.y < Mathf.Min(startPos.y, endPos.y))
            {
                posUpdate = transform.position;
                direction = -direction;
            }
        }

        transform.position = posUpdate;
    }

    void UpdateMoveHorizontal()
    {
        velocity = direction * moveSpeed * Vector3.right;

        // Unlike the vertical mover, the crossing step is still applied before reversing: with
        // bound 5, x 4.9 and a 0.2 step, it ends at 5.1 and then heads back.
        Vector3 posUpdate = transform.position + velocity * Time.fixedDeltaTime;
        if (direction == 1)
        {
            if (posUpdate.x > Mathf.Max(startPos.x, endPos.x))
            {
                direction = -direction;
            }
        }
        else
        {
            if (posUpdate.x < Mathf.Min(startPos.x, endPos.x))
            {
                direction = -direction;
            }
        }

        transform.position = posUpdate;
    }



    private void SetFlatformBreak()
    {
        // The collider goes after 0.1 s and the whole object after 4 s; the sprite is hidden at
        // once while BreakableFlatform.ApplyForce runs.
        Destroy(GetComponent<Collider2D>(), 0.1f);
        Destroy(gameObject, 4.0f);

        gameObject.GetComponent<SpriteRenderer>().enabled = false;

        BreakableFlatform breakableFlatform = gameObject.GetComponent<BreakableFlatform>() as BreakableFlatform;
        breakableFlatform.ApplyForce();

        SoundManager.Play3dSound(gameObject, new string[] { "Sounds/SFX/breakable_1", "Sounds/SFX/breakable_2" });
    }


    void Update()
    {
        if (isGhost)
        {
            // Any light listed by the GhostControl hides the platform, and an empty list shows it;
            // SetActiveGhosh runs only when the state actually changes.
            if (ghostControl.listLights.Count > 0)
            {
                if (activeGhosh)
                    SetActiveGhosh(false);
            }
            else
            {
                if (!activeGhosh)
                    SetActiveGhosh(true);
            }
        }
    }
    void OnTriggerEnter2D(Collider2D collider2D)
    {
        if (type == FlatformType.Breakabe)
        {
            BlastBullet blastBullet = collider2D.GetComponent<BlastBullet>();
            if (blastBullet != null)
            {
                SetFlatformBreak();
            }
        }
    }

    void OnTriggerExit2D(Collider2D collider2D)
    {
        // ArrayList.Remove does nothing when the collider is not in the list.
        if (!collider2D.isTrigger)
            collissBoxs.Remove(collider2D);
    }

    Vector3 ParsePosition(string str) {
        string st1 = str;

        // Expects "x,y" text, so "3.5,-2" gives (3.5, -2, 0). Text without a comma makes ss2[1]
        // throw IndexOutOfRangeException, and extra parts are ignored.
        string[] ss2 = st1.Split(',');
        return new Vector3(float.Parse(ss2[0], CultureInfo.InvariantCulture),float.Parse(ss2[1], CultureInfo.InvariantCulture),0);
    }

    /// <summary>
    /// These helpers give world-space edges from position, offset and size, ignoring scale and
    /// rotation: y 10, offset 0.5 and size 2 give a bottom of 9.5.
    /// </summary>
    private float GetBottomY(BoxCollider2D box2D)
    {
        return box2D.transform.position.y + box2D.offset.y - box2D.size.y / 2;
    }

    private float GetLeftX(BoxCollider2D box2D)
    {
        return box2D.transform.position.x + box2D.offset.x - box2D.size.x / 2;
    }

    private float GetRightX(BoxCollider2D box2D)
    {
        return box2D.transform.position.x + box2D.offset.x + box2D.size.x / 2;
    }

    private float GetTopY(BoxCollider2D box2D)
    {
        return box2D.transform.position.y + box2D.offset.y + box2D.size.y / 2;
    }
    private float GetCenterY(BoxCollider2D box2D)
    {
        return box2D.transform.position.y + box2D.offset.y;
    }
    private float GetCenterX(BoxCollider2D box2D)
    {
        return box2D.transform.position.x + box2D.offset.x;
    }

    #region Override methods
    public void SetDie()
    {
        if (type == FlatformType.Breakabe)
        {
            SetFlatformBreak();
        }
    }

    /// <summary>
    /// Needs a LifeUnit, which Start adds only to Breakabe platforms; the health bar is created on
    /// first use and refreshed after.
    /// </summary>
    public void SetKnockBack()
    {
        LifeUnit thisLifeUnit = this.GetComponent<LifeUnit>() as LifeUnit;
        if (thisLifeUnit.healthBar == null)
        {
            thisLifeUnit.InitHealthBar();
        }

        if (thisLifeUnit.healthBar != null)
        {
            thisLifeUnit.healthBar.UpdateHealth();
        }

    }
    #endregion

    void ShakePosition(float delta)
    {
        // Each call picks a fresh offset of up to delta on x and y around startPos, so repeated
        // calls jitter in place; the fall starts from the last jittered spot.
        this.transform.position = startPos + new Vector3(UnityEngine.Random.Range(-delta, delta), UnityEngine.Random.Range(-delta, delta), 0);
    }

}
