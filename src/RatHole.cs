/*
 * A rat hole that starts dark, with its trigger on and its spawner off. Pressing Interact at its
 * prompt starts the SpawnDoor. Once killedNumber reaches spawnLimit, the hole turns light, gets a
 * map icon and is appended to RatHoleGroup.listRatHole, and rhIndex remembers its slot. In the
 * light state the same key switches the minimap to full view, opens the rat-hole list at rhIndex
 * and may play a one-time guide talk. The prompt label uses the same GUIManager current-and-queue
 * handling as other interactables.
 */
using UnityEngine;

public class RatHole : MonoBehaviour
{
    public string displayName;


    public SpriteRenderer darkHoleSprite;
    public SpriteRenderer lightHoleSprite;
    public SpawnDoor ratHoleSpawnDoor;

    public GameObject glowGroup;
    public Transform ratHoleIcon;
    public GameObject openLabelPref;
    public GameObject openLabel;
    public RoomData roomData;
    /// <summary>
    /// False is the dark, uncleared state; it turns true once killedNumber reaches spawnLimit.
    /// </summary>
    private bool isLightHole;
    private bool isUsing;

    public GameObject warningPref;
    public TweenScale tw;

    private Collider2D charCollider;

    /// <summary>
    /// This hole's slot in RatHoleGroup.listRatHole, set when it turns light.
    /// </summary>
    private int rhIndex;
    /// <summary>
    /// Lets onRatHoleActivated fire at most once per hole.
    /// </summary>
    private bool isEverActivated = false;

    void Start()
    {

        // Living under ratHoleGroup lets RatHoleGroup show or hide holes as rooms change; roomData
        // records which room owns this one.
        transform.parent = GameManager.instance.ratHoleGroup;
        roomData = Room.instance.roomData;
        displayName = ConfigManager.GetGUIString("RatHole");

        ratHoleSpawnDoor.enemyName = ConfigManager.activitiesConfig["RatHole"]["enemiesName"][0].ToString();

        ratHoleSpawnDoor.spawnTime[0] = ConfigManager.activitiesConfig["RatHole"]["minTime"].ToFloat();
        ratHoleSpawnDoor.spawnTime[1] = ConfigManager.activitiesConfig["RatHole"]["maxTime"].ToFloat();
        ratHoleSpawnDoor.spawnNumber = ConfigManager.activitiesConfig["RatHole"]["spawnNumber"].ToFloat();
        ratHoleSpawnDoor.spawnLimit = ConfigManager.activitiesConfig["RatHole"]["spawnLimit"].ToFloat();
        // The first spawn waits a third of a random interval; with minTime 6 and maxTime 12 that
        // is 2 to 4 seconds.
        ratHoleSpawnDoor.startSpawnTime = UnityEngine.Random.Range(ratHoleSpawnDoor.spawnTime[0], ratHoleSpawnDoor.spawnTime[1]) / 3;
        // A random spawner replaces the configured enemy name with one picked from its own
        // enemiesName list.
        if (ratHoleSpawnDoor.isRandomSpawner)
        {
            var ix = UnityEngine.Random.Range(0, ratHoleSpawnDoor.enemiesName.Length);
            ratHoleSpawnDoor.enemyName = ratHoleSpawnDoor.enemiesName[ix];
        }
        // isLightHole is still false here, so every hole starts dark.
        SetStatus(isLightHole);
        ratHoleSpawnDoor.onEnemySpawn = onSpawnEnemy;

    }

    void onSpawnEnemy()
    {
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/rathole_spawn", true);
    }

    /// <summary>
    /// Sprites swap, and the trigger is always set opposite to the spawner; dark keeps the trigger
    /// on so the prompt can be reached.
    /// </summary>
    public void SetStatus(bool isLightHole)
    {
        this.isLightHole = isLightHole;
        ratHoleSpawnDoor.enabled = isLightHole;
        GetComponent<Collider2D>().enabled = !isLightHole;
        lightHoleSprite.gameObject.SetActive(isLightHole);
        darkHoleSprite.gameObject.SetActive(!isLightHole);
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.name == "Character")
        {
            charCollider = collider;
            if (openLabel == null)
            {
                openLabel = (GameObject)GameObject.Instantiate(openLabelPref);
                openLabel.GetComponent<InputGUI>().keyCode = KeyManager.getKeyValue("Interact");
                openLabel.transform.parent = UIIngame.instance.bottomLeft;
                openLabel.transform.localScale = Vector3.one;

                tw = openLabel.GetComponentInChildren<TweenScale>();
                EventDelegate.Add(tw.onFinished, delegate ()
               {
                   if (tw.direction == AnimationOrTween.Direction.Reverse)
                       openLabel.SetActive(false);
               });

                UpdateTextPosition();
            }
            else
            {
                // The activation event goes out only on an entry after the first, since the first
                // entry takes the creation branch, and then only once.
                if(!isEverActivated && EventManager.instance.onRatHoleActivated!=null)
                {
                    isEverActivated = true;
                    EventManager.instance.onRatHoleActivated(this);
                }
                openLabel.SetActive(true);
                tw.ResetToBeginning();
                tw.PlayForward();
            }
            openLabel.GetComponent<InputGUI>().targetLabel.text = !string.IsNullOrEmpty(displayName) ? displayName : this.gameObject.name;
            // Another prompt is current: shrink and queue it so this one takes over.
            if (GUIManager.instance.currentOpenLabel != null && GUIManager.instance.currentOpenLabel != openLabel)
            {
                if (GUIManager.instance.currentOpenLabel.GetComponentInChildren<TweenScale>() != null)
                {
                    GUIManager.instance.currentOpenLabel.GetComponentInChildren<TweenScale>().PlayReverse();
                }

                GUIManager.instance.openLabelQueue.Add(GUIManager.instance.currentOpenLabel);
            }

            // Removes any queued copy of this label so it is never both current and queued.
            if (GUIManager.instance.openLabelQueue.Contains(openLabel))
                GUIManager.instance.openLabelQueue.Remove(openLabel);
            GUIManager.instance.currentOpenLabel = openLabel;
            openLabel.SetActive(true);
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.name == "Character")
        {
            // A queued label is only dequeued; the current one is cleared and shrunk, and the
            // shrink handler then hides it.
            if (GUIManager.instance.openLabelQueue.Contains(openLabel))
                GUIManager.instance.openLabelQueue.Remove(openLabel);
            else if (GUIManager.instance.currentOpenLabel == openLabel)
            {
                GUIManager.instance.currentOpenLabel = null;
                if (openLabel.activeSelf)
                {
                    if (tw.enabled)
                    {
                        tw.PlayReverse();
                    }
                    else
                    {
                        tw.enabled = true;
                        tw.PlayReverse();
                    }
                }

            }
            // Unlike InteractObject, there is no hold here to cancel on exit.
            charCollider = null;


        }
    }

    /// <summary>
    /// Same placement maths as InteractObject.UpdateTextPosition, but projected from this hole's
    /// own transform: screen pixels × height / Screen.height, raised 110 and kept 80 under the top.
    /// </summary>
    private void UpdateTextPosition()
    {
        if (Camera.main == null) // camera miss
        {
            return;
        }
        if (openLabel == null) // not create label_Press_Get_Item
        {
            return;
        }
        if (!openLabel.gameObject.activeSelf) // open when press_Get_Item appear in canvas
        {
            return;
        }

        //position of label_Press_Get_Item
        Vector3 offset = Vector3.zero;
        if (GetComponent<Collider2D>() is BoxCollider2D)
        {
            BoxCollider2D boxCollider = (BoxCollider2D)GetComponent<Collider2D>();
            offset = Vector3.up * (boxCollider.offset.y + boxCollider.size.y / 2f);
        }
        Vector3 vecPos = UIIngame.GetNGUIPosFromWorldPos(transform.position + offset);
        openLabel.transform.position = vecPos;

        Vector2 WorldToScreenPoint = Camera.main.WorldToScreenPoint(transform.position);
        float height = GameManager.instance.uiRoot.manualHeight;
        if (GameManager.instance.uiRoot.scalingStyle == UIRoot.Scaling.PixelPerfect)
        {
            height = Screen.height;
        }

        float z = (WorldToScreenPoint.y / Screen.height) * height + 110;
        float x = (WorldToScreenPoint.x / Screen.height) * height + 0;

        if (z > height - 80)
            z = height - 80;
        openLabel.transform.localPosition = new Vector3(x, z, 0);
    }

    void AddWarningFX(float time, Vector3 pos)
    {
        // The effect is parented to the hole, placed at a local position and destroyed after time
        // seconds.
        GameObject fx = (GameObject)GameObject.Instantiate(warningPref);
        fx.transform.parent = transform;
        fx.transform.localPosition = pos;
        Destroy(fx, time);
    }
    /// <summary>
    /// Runs the exit when the hole is disabled, as RatHoleGroup does on room change, so GUIManager
    /// does not keep its label current.
    /// </summary>
    void OnDisable()
    {
        if (charCollider != null)
            OnTriggerExit2D(charCollider);
    }
    void Update()
    {
        UpdateTextPosition();
        // A character collider switched off while inside sends no exit, so the exit is run here
        // and the frame ends.
        if (charCollider != null && !charCollider.enabled)
        {
            OnTriggerExit2D(charCollider);
            return;
        }
        UpdateGuide();
        if (!isLightHole)
        {
            if (GetComponent<Collider2D>() != null
                     && openLabel != null
                     && openLabel.activeSelf
                     && openLabel == GUIManager.instance.currentOpenLabel)
            {
                if (KeyManager.GetButtonDown("Interact")
                    || Joystick_button.instance != null && Joystick_button.instance.Joystick_action)
                {
                    SoundManager.Play3dSound(gameObject, "Sounds/SFX/rathole_active", true);
                    // Starts the spawner, dismisses the prompt through the exit path and turns the
                    // trigger off so the hole cannot be re-activated while it spawns; the warning
                    // shows for two seconds, 3 up and 1 right.
                    ratHoleSpawnDoor.enabled = true;// add rat hole
                    OnTriggerExit2D(Character.instance.GetComponent<Collider2D>());
                    GetComponent<Collider2D>().enabled = false;
                    AddWarningFX(2f, Vector3.up * 3f + Vector3.right);
                }
            }
            // Checked every frame while dark; setting isLightHole below keeps it from running
            // twice.
            if (ratHoleSpawnDoor.killedNumber >= ratHoleSpawnDoor.spawnLimit)
            {
                QuestManager.instance.UpdateSideQuests("RatHole", "activities", 1);
                if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("Activate10RatHolesInOnePlayThrough"))
                {
                    AchievementManager.instance.UpdateAchievement("Activate10RatHolesInOnePlayThrough", 1);
                }
                ratHoleSpawnDoor.enabled = false;
                lightHoleSprite.gameObject.SetActive(true);
                darkHoleSprite.gameObject.SetActive(false);
                // The trigger comes back on so the light hole can be used for travel.
                GetComponent<Collider2D>().enabled = true;
                isLightHole = true;
                GameManager.instance.CreateIconInMap(Room.instance.roomData, "Icon_RatHole", transform.position + Vector3.up * 4);
                // Reading the count before Add makes rhIndex this hole's index in the list; with
                // two holes already cleared it becomes 2.
                rhIndex = GameManager.instance.ratHoleGroup.GetComponent<RatHoleGroup>().listRatHole.Count;
                GameManager.instance.ratHoleGroup.GetComponent<RatHoleGroup>().listRatHole.Add(GetComponent<RatHole>());
            }
        }
        else
        {
            //when rat hole is active
            if (GetComponent<Collider2D>() != null
            && openLabel != null
            && openLabel.activeSelf
            && openLabel == GUIManager.instance.currentOpenLabel
             && GUIManager.instance.selectedGUIObject == null)
            {
                // Reached only when no GUI object is selected; the list is opened at this hole's
                // rhIndex.
                if (KeyManager.GetButtonDown("Interact")
                    || Joystick_button.instance != null && Joystick_button.instance.Joystick_action)
                {
                    GameManager.instance.showingFillMiniMap = true;
                    GameManager.instance.UpdateShowingFullMiniMap();
                    GUIManager.instance.ratHoleList.GetComponent<RatHoleIconList>().crLocalIndex = this.rhIndex;
                    GUIManager.instance.ratHoleList.gameObject.SetActive(true);
                    string guideOb = "UseRatHole";

                    // The guide talk plays only if "UseRatHole" is not yet among the player's
                    // guided objects and a guide entry exists for it; when the talk ends,
                    // timeScale is set to 0.
                    if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString(guideOb)
                        && ConfigManager.DescConfig["guideObjects"].ContainsKey(guideOb))// neu rat hole chua guide roi
                    {
                        CutSceneScreen.instance.PlayTalking(ConfigManager.DescConfig["guideObjects"][guideOb]["talks"], () =>
                        {

                            Time.timeScale = 0;
                        }
                        );
                    }
                }
            }
        }
    }
    void UpdateGuide()
    {
        // Within 5 units of the hole, Buck is asked to guide toward it.
        if (Vector3.Distance(transform.position, Character.instance.transform.position) < 5 &&
                Buck.instance != null)
        {
            Buck.instance.ObjectGuide("RatHole", this.gameObject);
        }
    }
}
