/*
 * Shows one side quest on the quest board as a title label plus one row per goal, built from
 * QuestManager's live goal data and ConfigManager's quest, description and NPC tables.
 * UpdateSideQuestData is the entry point: it reuses or creates goal rows under seqGroup through
 * InitSeqObject. Finished goals get a fade, a check and a particle burst, and once the quest is in
 * the completed list all rows are swapped for a single return-to-the-quest-giver row. isNew and
 * isDone carry state between calls: isDone stops all further refreshes, and isNew stays true only
 * until a goal row has been drawn. New rows fade in through AddEffectNewAction.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class SideQuestBoard : MonoBehaviour {
    public AnimationCurve textAnimCurve;
    public GameObject seqObject;
    public GameObject seqObjPref;
    public UILabel descText;
    public Transform seqGroup;
    public string questName;

    /// <summary>
    /// True until a refresh draws a goal row. While it is still true, a quest that is already
    /// completed goes straight to the return-to-NPC row without showing its goals.
    /// </summary>
    private bool isNew = true;
    /// <summary>
    /// Local position of the first row inside seqGroup; later rows are stacked below it.
    /// </summary>
    private Vector3 InitPos = new Vector3(50, 10, 0);
    /// <summary>
    /// Set once the return-to-NPC row is shown; after that UpdateSideQuestData returns immediately.
    /// </summary>
    public bool isDone = false;
    public GameObject particlePref;
    // Use this for initialization
    void Start () {
		
	}
    void OnEnable()
    {

    }

    /// <summary>
    /// Creates an empty goal row at slot index, lineSpacing units below InitPos; for index 2 and
    /// spacing 20 the row lands at (50, -30, 0). The caller fills in its text and icon.
    /// </summary>
    GameObject InitSeqObject(int index, float lineSpacing)
    {
        GameObject seqObj = (GameObject)Instantiate(seqObjPref);
        seqObj.transform.parent = seqGroup.transform;
        seqObj.transform.localScale = Vector3.one;
        seqObj.transform.localPosition = InitPos + Vector3.down * lineSpacing * index;
        AddEffectNewAction(seqObj);

        return seqObj;
    }

    /// <summary>
    /// Creates a row with its text and icon already set, at an explicit position rather than a
    /// slot.
    /// </summary>
    GameObject InitSeqObject(Vector3 pos, string target_text, string spriteName)
    {
        GameObject seqObj = (GameObject)Instantiate(seqObjPref);
        seqObj.transform.parent = seqGroup.transform;
        seqObj.transform.localScale = Vector3.one;
        seqObj.transform.localPosition = pos;

        seqObj.GetComponent<TargetLabel>().targetText.text = target_text;
        seqObj.GetComponent<TargetLabel>().exclamIcon.spriteName = spriteName;

        // The icon sits just past the end of the text: the text's x plus its pixel width plus 25,
        // so a 120-wide label puts the icon 145 right of the label's origin. The width must be
        // read after the text is assigned above.
        seqObj.GetComponent<TargetLabel>().exclamIcon.transform.localPosition = 
            seqObj.GetComponent<TargetLabel>().targetText.transform.localPosition + 
            Vector3.right * (seqObj.GetComponent<TargetLabel>().targetText.width + 25);

        AddEffectNewAction(seqObj);

        return seqObj;
    }

    GameObject InitSeqObject(Vector3 pos, string target_text)
    {
        return InitSeqObject(pos, target_text, "Icon_Base");
    }

    /// <summary>
    /// Retexts an existing row and realigns its icon to the new text width, with the same 25 offset
    /// as InitSeqObject.
    /// </summary>
    void UpdateSeqObject(GameObject seqObj, string target_text)
    {
        seqObj.GetComponent<TargetLabel>().targetText.text = target_text;
        seqObj.GetComponent<TargetLabel>().exclamIcon.transform.localPosition =
            seqObj.GetComponent<TargetLabel>().targetText.transform.localPosition +
            Vector3.right * (seqObj.GetComponent<TargetLabel>().targetText.width + 25);
    }

    /// <summary>
    /// Same as UpdateSeqObject, but run as a coroutine after a 0.5 second wait, so it must be
    /// started with StartCoroutine.
    /// </summary>
    IEnumerator UpdateSeqObjectDelay(GameObject seqObj, string target_text)
    {
        yield return new WaitForSeconds(0.5f);
        Debug.Log("target_text");
        seqObj.GetComponent<TargetLabel>().targetText.text = target_text;
        seqObj.GetComponent<TargetLabel>().exclamIcon.transform.localPosition =
            seqObj.GetComponent<TargetLabel>().targetText.transform.localPosition +
            Vector3.right * (seqObj.GetComponent<TargetLabel>().targetText.width + 25);
    }

    /// <summary>
    /// Does nothing once isDone is set, or when the quest is not among the current quests. Each key
    /// of the quest's current data is one goal, and its Quantity is what remains, so zero or less
    /// means that goal is finished.
    /// </summary>
    public void UpdateSideQuestData()
    {
        if (isDone) return;
        JsonData curData;
        if(QuestManager.instance.GetCurrentQuestsData().ContainsKey(questName))
            curData = QuestManager.instance.GetCurrentQuestsData()[questName];
        else
            return;
        JsonData currentQuestConfig = ConfigManager.sideQuestsConfig[questName];
        JsonData []goals= { currentQuestConfig["Goal"] };

        Debug.Log(questName);
        string questName_desc = ConfigManager.DescConfig["sideQuest"][questName]["DisplayName"].ToString();
        descText.text = questName_desc;

        //check new quest
        if (QuestManager.instance.newQuestData.ContainsString(questName))
        {
            // The particle object is switched on and played in place. The quest name is then taken
            // out of newQuestData so the burst plays only on the first refresh after the quest
            // arrives.
            particlePref.gameObject.SetActive(true);
            particlePref.GetComponent<ParticleSystem>().Play(true);
            QuestManager.instance.newQuestData.RemoveAt(QuestManager.instance.newQuestData.IndexOf(questName));
        }

        // Only taken while isNew is still true, that is when the first refresh already finds the
        // quest complete. A completion seen after rows are shown is handled by the delayed
        // callback in the finished-goal branch. [05EDFF]...[-] is an NGUI colour tag.
        if (QuestManager.instance.GetCompletedSideQuests().ContainsString(questName) && isNew) //done
        {
            descText.text = questName_desc + " - [05EDFF]" + ConfigManager.GetGUIString("Done") + "[-]";
            string npcName = currentQuestConfig["QuestGiver"].ToString();
            // The returnQuest description is a format string that receives the quest giver's
            // display name; the row icon is the sprite "npc_" plus the giver's key.
            string targetText = string.Format(ConfigManager.DescConfig["quest"]["returnQuest"].ToString(), ConfigManager.NPCConfig[npcName]["displayName"].ToString());
            InitSeqObject(InitPos, targetText, "npc_" + npcName);
            isNew = false;
            isDone = true;
            return; 
        }
        //update data

        GameObject seqObj = null;
        // Rows are matched to goals by child index: existing children are reused and reactivated,
        // and missing ones are created.
        for (int i = 0; i < curData.Count; i++)
        {
            if(i>= seqGroup.transform.childCount)
            {
                seqObj = InitSeqObject(i, 20f);
            }
            else
            {
                seqObj = seqGroup.GetChild(i).gameObject;
                seqObj.SetActive(true);
            }

            string keyName = curData.GetKeyByIndex(i);
            // Finished goal: check the toggle and show the goal text with a Completed tag, then
            // fade every UI part of the row toward half alpha over one second (NGUI's
            // TweenAlpha.Begin takes duration, then target alpha).
            if (curData[keyName]["Quantity"].ToFloat() <= 0)
            {
                seqObj.GetComponent<TargetLabel>().targetToggle.value = true;
                string goalName = ConfigManager.sideQuestsConfig[questName]["Goal"][keyName]["Name"].ToString();
                string targetText = ConfigManager.DescConfig["sideQuest"][questName][goalName] + " - [05EDFF]Completed[-]";
                string spriteName = curData[keyName]["spriteName"].ToString();
                isNew = false;

                seqObj.GetComponent<TargetLabel>().targetText.text = targetText;
                // An empty spriteName disables the icon rather than keeping whatever sprite a
                // reused row had.
                if (!string.IsNullOrEmpty(spriteName))
                {
                    seqObj.GetComponent<TargetLabel>().exclamIcon.spriteName = spriteName;
                    seqObj.GetComponent<TargetLabel>().exclamIcon.alpha = 1;
                }
                else
                {
                    seqObj.GetComponent<TargetLabel>().exclamIcon.enabled = false;
                }
                // Both finished and in-progress rows place the icon 30 right of the text end and
                // 10 up, unlike the 25 offset used when rows are created.
                seqObj.GetComponent<TargetLabel>().exclamIcon.transform.localPosition =
                    seqObj.GetComponent<TargetLabel>().targetText.transform.localPosition +
                    Vector3.right * (seqObj.GetComponent<TargetLabel>().targetText.width + 30) +
                    Vector3.up * 10f;

                UIRect[] childOveride = seqObj.GetComponentsInChildren<UIRect>();
                foreach (var child in childOveride)
                {
                    TweenAlpha twen = TweenAlpha.Begin(child.gameObject, 1, 0.5f);
                }

                seqObj.GetComponent<TargetLabel>().targetToggle.value = true;
                if (seqObj.GetComponent<TargetLabel>().particlePref != null)
                {
                    seqObj.GetComponent<TargetLabel>().particlePref.gameObject.SetActive(true);
                    seqObj.GetComponent<TargetLabel>().particlePref.GetComponent<ParticleSystem>().Play(true);
                }
                // completedObj is declared inside the loop body, so each callback captures its own
                // row. Capturing seqObj, which lives outside the loop, would give every callback
                // the last row.
                GameObject completedObj = seqObj;
                // Deferred through GameManager.StartDelayRealtime with 1. By then the row may be
                // destroyed, and a destroyed Unity object compares equal to null, hence the check.
                GameManager.instance.StartDelayRealtime(1, () =>
                {
                    if (completedObj != null)
                        completedObj.GetComponent<TargetLabel>().isCompleted = true;

                    // If the whole quest is now complete, every goal row under this board is
                    // destroyed and replaced by the single return-to-NPC row, giving the same
                    // result as the first-refresh branch above.
                    if (QuestManager.instance.GetCompletedSideQuests().ContainsString(questName))
                    {
                        isDone = true;
                        TargetLabel[] trLabels = this.transform.GetComponentsInChildren<TargetLabel>();
                        foreach (var target in trLabels)
                        {
                            Destroy(target.gameObject);
                        }
                        particlePref.gameObject.SetActive(true);
                        particlePref.GetComponent<ParticleSystem>().Play(true);
                        descText.text = questName_desc + " - [05EDFF]Done[-]";
                        string npcName = currentQuestConfig["QuestGiver"].ToString();
                        string targetText = string.Format(ConfigManager.DescConfig["quest"]["returnQuest"].ToString(), ConfigManager.NPCConfig[npcName]["displayName"].ToString());
                        InitSeqObject(InitPos, targetText, "npc_" + npcName);
                        isDone = true;
                    }
                });
            }
            else
            {
                // In-progress goal: progress is the configured goal quantity minus what remains,
                // so a goal of 5 with 2 remaining shows 3/5.
                seqObj.GetComponent<TargetLabel>().targetToggle.value = false;
                float goalQuantity = ConfigManager.sideQuestsConfig[questName]["Goal"][keyName]["Quantity"].ToInt();
                float crQuantity = goals[0][keyName]["Quantity"].ToFloat() - curData[keyName]["Quantity"].ToFloat();

                string goalName = ConfigManager.sideQuestsConfig[questName]["Goal"][keyName]["Name"].ToString();
                string targetText = string.Empty;
                // Goals that are diaries listed in both diary tables show pages held out of the
                // diary's total page count instead of a quantity.
                if(ConfigManager.diaryConfig.ContainsKey(keyName) && ConfigManager.InventoryPlayerConfig["diary"].ContainsKey(keyName))
                {
                    targetText = ConfigManager.DescConfig["sideQuest"][questName][goalName] 
                        + " : [00CD00]" + ConfigManager.InventoryPlayerConfig["diary"][keyName].ToInt()
                        +"[-]/"+ ConfigManager.diaryConfig[keyName]["Pages"].Count;
                }
                else
                {
                    targetText = ConfigManager.DescConfig["sideQuest"][questName][goalName] 
                        + " : [00CD00]" + crQuantity
                        +"[-]/" + goals[0][keyName]["Quantity"].ToFloat();
                }

                string spriteName = curData[keyName]["spriteName"].ToString();
                isNew = false;

                seqObj.GetComponent<TargetLabel>().targetText.text = targetText;
                if (!string.IsNullOrEmpty(spriteName))
                {
                    seqObj.GetComponent<TargetLabel>().exclamIcon.spriteName = spriteName;
                    seqObj.GetComponent<TargetLabel>().exclamIcon.alpha = 1;
                }
                else
                {
                    seqObj.GetComponent<TargetLabel>().exclamIcon.enabled = false;
                }
                seqObj.GetComponent<TargetLabel>().exclamIcon.transform.localPosition =
                    seqObj.GetComponent<TargetLabel>().targetText.transform.localPosition +
                    Vector3.right * (seqObj.GetComponent<TargetLabel>().targetText.width + 30) +
                    Vector3.up * 10f;
            }          
        }
        // Removes rows left over from a refresh that had more goals. Destroy only takes effect
        // after the frame's update, so childCount does not shrink while this loop runs.
        for(int i = curData.Count; i < seqGroup.childCount; i++)
        {
            Destroy(seqGroup.GetChild(i).gameObject);
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Fades every UI element of obj in from 0.2 to full alpha over 2.5 seconds along the quest
    /// action tree's curve. Time scale is ignored, so the fade also runs while the game is paused.
    /// The values passed to Begin are overwritten right after, and each tween component is
    /// destroyed when it finishes.
    /// </summary>
    public void AddEffectNewAction(GameObject obj)
    {
        UIRect[] childOveride = obj.GetComponentsInChildren<UIRect>();
        foreach (var child in childOveride)
        {
            TweenAlpha twen = TweenAlpha.Begin(child.gameObject, 1 * child.alpha, 0.2f *child.alpha);
            twen.from = 0.2f;
            twen.to = 1f;
            twen.ignoreTimeScale = true;
            twen.duration = 2.5f;
            twen.animationCurve = GameManager.instance.questBoard.questActionTree.animCurve;
            EventDelegate.Add(twen.onFinished, () => 
            {
                Destroy(twen);
            });
        }
    }
    /// <summary>
    /// Pulses obj from normal size to 1.2 times over 0.2 seconds along textAnimCurve, ignoring time
    /// scale, and removes the tween when done.
    /// </summary>
    public void AddEffectFeedBack(GameObject obj)
    {
        TweenScale twScale = TweenScale.Begin(obj, 0.2f, Vector3.one);
        twScale.from = Vector3.one;
        twScale.to = Vector3.one*1.2f;
        twScale.ignoreTimeScale = true;
        twScale.duration = 0.2f;
        twScale.animationCurve = textAnimCurve;
        EventDelegate.Add(twScale.onFinished, () =>
        {
            Destroy(twScale);
        });
    }

    // Update is called once per frame
    void Update () {
	
	}
}
