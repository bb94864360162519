/*
 * Keeps one SideQuestBoard per current side quest under sideQuestGroup and stacks the boards
 * vertically. firstTimeInit builds the boards once, and clearSideQuestObject destroys them and
 * allows another build. ShowSideQuests refreshes and shows the list or hides it. Update restacks
 * every frame, so board heights follow rows being added or removed.
 */
using LitJson;
using UnityEngine;

public class SideQuestGroupController : MonoBehaviour {

    public SideQuestBoard sideQuestBoard;
    public Transform sideQuestGroup;
    public GameObject sideQuestObject;
    public GameObject sideQuestPref;

    private static float spacing = 20;


    // Use this for initialization
    void Start () {
		
	}

    bool isInited = false;
    /// <summary>
    /// Builds a board for each key of the current quest data. If that data is null it returns
    /// without setting isInited, so a later call tries again.
    /// </summary>
    public void firstTimeInit()
    {
        if (!isInited)
        {
            JsonData sideQuestData = QuestManager.instance.GetCurrentQuestsData();
            if (sideQuestData == null)
                return;
            for (int i = 0; i < sideQuestData.Count; i++)
            {
                InitSideQuestObject(sideQuestData.GetKeyByIndex(i));
            }
            isInited = true;
        }
    }

    /// <summary>
    /// Destroys the boards of the quests that are current right now; boards for quests no longer
    /// current are left in place.
    /// </summary>
    public void clearSideQuestObject()
    {
        JsonData sideQuestData = QuestManager.instance.GetCurrentQuestsData();
        if (sideQuestData == null)
            return;
        for (int i = 0; i < sideQuestData.Count; i++)
        {
            RemoveSideQuestObject(sideQuestData.GetKeyByIndex(i));
        }
        isInited = false;
    }

    TweenAlpha twAlpha;
    UIPanel panel;

    void OnEnable()
    {

    }

    bool status = false;
    float showTime = 5 ;
    public void ShowSideQuests(bool status)
    {
        if (status)
        {
            UpdateSideQuestListData();
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void UpdateSideQuestListData()
    {
        // Uses one index for both sideQuestGroup and this transform, so both must hold the same
        // children in the same order.
        for (int i = 0; i < transform.childCount; i++)
        {
            if (sideQuestGroup.GetChild(i).gameObject.activeSelf)
                transform.GetChild(i).GetComponent<SideQuestBoard>().UpdateSideQuestData();
        }
        UpdateSideQuestPosition();
    }

    /// <summary>
    /// Destroys every board whose questName matches, restacking after each one.
    /// </summary>
    public void RemoveSideQuestObject(string qName)
    {
        for(int i = 0; i < transform.childCount; i++)
        {
            if(transform.GetChild(i).GetComponent<SideQuestBoard>().questName == qName)
            {
                Destroy(transform.GetChild(i).gameObject);
                UpdateSideQuestPosition();
            }
        }
    }

    /// <summary>
    /// The board must have its questName before UpdateSideQuestData, which looks the quest up by
    /// that name.
    /// </summary>
    public GameObject InitSideQuestObject(string qName)
    {
        GameObject seqObject = (GameObject) Instantiate(sideQuestPref);
        seqObject.transform.parent = sideQuestGroup.transform;
        seqObject.transform.localScale = Vector3.one;
        seqObject.GetComponent<SideQuestBoard>().questName = qName;
        seqObject.GetComponent<SideQuestBoard>().UpdateSideQuestData();
        UpdateSideQuestPosition();
        return seqObject;
    }

    public void UpdateSideQuestPosition()
    {
        // GetComponentsInChildren skips inactive objects by default, so hidden boards take no
        // room.
        SideQuestBoard[] childActived = GetComponentsInChildren<SideQuestBoard>();
        for(int i = 0; i < childActived.Length; i++)
        {
            if(i==0) //header
            {
                childActived[i].transform.localPosition = Vector3.zero;
            }
            else
            {
                //adding into
                int childActiveLength = childActived[i - 1].seqGroup.GetComponentsInChildren<TargetLabel>().Length;
                // Each board sits below the previous one by that board's row count times 20, plus
                // 40; three rows give 100.
                float spacingDown = childActiveLength * spacing + 40;

                childActived[i].transform.localPosition = childActived[i - 1].transform.localPosition + Vector3.down * spacingDown;
            }
        }
    }

    // Update is called once per frame
    void Update () {
        UpdateSideQuestPosition();
    }
}
