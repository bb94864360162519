/*
 * Inventory access point: interacting opens the Character screen, advances the inventory tutorial
 * the first time, and counts the first-open achievement when it is tracked. While GameManager
 * reports an upgrade available it also keeps an upgrade icon beside the object, creating it on
 * demand and destroying it once no upgrade remains.
 */
using UnityEngine;
public class InventoryTrigger : InteractiveObject
{
    public static InventoryTrigger instance;
    public GameObject UpIcon;
    public GameObject UpIconPref;
    protected override void Awake()
    {
        base.Awake();
        // The last trigger to wake becomes the static instance.
        instance = this;
    }
    public override void OnInteract()
    {
        base.OnInteract();

        // Recording "Inven" in guidedObjects keeps these tutorial steps from running again on
        // later interactions.
        if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("Inven") && TutorialManager.instance.listTut.ContainsKey("Inven"))
        {
            ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("Inven");
            TutorialManager.instance.FinishStep("Inven", string.Empty);
            TutorialManager.instance.InitTutorial("2a");
            TutorialManager.instance.InitTutorial("2b");
            TutorialManager.instance.crIndex = 2;
        }

        CharController.instance.ClearInput();
        GUIManager.instance.showScreen(SCREEN.Character);
        if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("OpenInventory1stTime"))
        {
            AchievementManager.instance.UpdateAchievement("OpenInventory1stTime", 1);
        }
    }
    GameObject InitUpIcon()
    {
        GameObject go = UnityEngine.Object.Instantiate(UpIconPref) as GameObject;
        go.transform.parent = UIIngame.instance.bottomLeft;
        go.transform.localScale = Vector3.one;
        return go;
    }
    void UpdateUpIconPosition()
    {
        if (Camera.main == null)
        {
            return;
        }
        if (UpIcon == null || GetComponent<Collider2D>() == null) return;

        if (!GetComponent<Collider2D>().enabled)
        {
            UpIcon.SetActive(false);
        }
        if (!UpIcon.activeSelf) return;
        Vector3 collOffset = Vector3.zero;
        if (GetComponent<Collider2D>() is BoxCollider2D)
        {
            BoxCollider2D boxCol = (BoxCollider2D)GetComponent<Collider2D>();
            collOffset = Vector3.up * (boxCol.offset.y + boxCol.size.y / 2);
            // Unlike the base label, the icon sits at the box's top-right corner rather than top
            // centre.
            collOffset += Vector3.right * (boxCol.offset.x + boxCol.size.x / 2);
        }

        Vector3 pos = UIIngame.GetNGUIPosFromWorldPos(transform.position + collOffset);
        UpIcon.transform.position = pos;
    }
    void OnDisable()
    {
        if (UpIcon != null)
        {
            Destroy(UpIcon);
        }
    }
    protected override void Update()
    {
        base.Update();
        if (GameManager.instance.isUpgradeAvailable)
        {
            if (UpIcon != null)
            {
                UpdateUpIconPosition();
            }
            else
            {
                // A new icon is only positioned from the following frame on.
                UpIcon = InitUpIcon();
            }
        }
        else
        {
            if (UpIcon != null)
            {
                Destroy(UpIcon);
            }
        }
    }
}
