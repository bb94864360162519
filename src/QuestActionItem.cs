/*
 * Draws one node of a quest action tree as a row whose child rows live in subActionsGroup. SetData
 * fills the row from a JSON action (display string, remaining count, timer, icon, finished state).
 * Rows with a display entry get size 1 and hidden ones get size 0; sizes stack rows downward in
 * steps of tree.marginY. ApplyUpdateQuestData compares new data with the rendered children. It
 * appends newly opened sub-actions with a highlight effect, clears children once all are finished,
 * or plays a check and fade when the action itself completes. Each branch returns control to
 * tree.ApplyUpdateQuestData, either directly, after a one-second delay or when a fade ends.
 */
using UnityEngine;
using LitJson;



public class QuestActionItem : MonoBehaviour
{
    public QuestActionTree tree;
    public QuestActionItem parent;

    public GameObject particlePref;

    public UILabel text;
    public UIToggle finishToogle;
    public bool isNew = false; //la quest vua them vao todo list
    public bool isFinished = false; //la mat nhiem vu da hoan thanh
    public Transform displayGroup;
    public Transform subActionsGroup;
    public UISprite icon;
    public JsonData data;

    /// <summary>
    /// The number of marginY steps this row takes up: its own line, 1 or 0, plus the sizes of the
    /// sub-actions appended to it.
    /// </summary>
    public int size = 1;
    /// <summary>
    /// True once UpdateDisplayData has restamped startTime in a room other than Base. Cleared again
    /// in Base.
    /// </summary>
    bool startTimer = false;
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    /// <summary>
    /// Depth-first search through subActionsGroup. Returns this row if its data matches, otherwise
    /// the first matching descendant, or null. Every child must carry a QuestActionItem.
    /// </summary>
    public QuestActionItem GetQuestItemByData(JsonData actionData) {
        if (data == actionData) {
            return this;
        } else {
            for (int i = 0; i < subActionsGroup.childCount; i++) {
                var q = subActionsGroup.GetChild(i).GetComponent<QuestActionItem>();
                var t = q.GetQuestItemByData(actionData);
                if (t != null) {
                    return t;
                }
            }

            return null;
        }
    }

    public void ApplyUpdateQuestData() {
        // Recomputed from data on each call. A missing key counts as not finished.
        isFinished = data.ContainsKey("isFinished") && data["isFinished"].ToBool();

        // The row already shows as finished and still is, so there is nothing to animate and the
        // tree continues at once.
        if (finishToogle.value && isFinished) {
            tree.ApplyUpdateQuestData(data);
        } else {

            //bien cho nho
            bool isOpen;

            if (data.ContainsKey("actions") && data["actions"].Count > 0) {
                JsonData json = data["actions"];

                bool add = false; // xem coi co chit quest nao moi hay hok

                // Only indices beyond the current child count are examined, so new actions are
                // expected at the end. Actions not yet open are skipped and examined again on a
                // later update.
                if (json.Count > subActionsGroup.childCount) {
                    for (int i = 0; i < json.Count; i++) {
                        if (i >= subActionsGroup.childCount) {
                            isOpen = json[i]["isOpen"].ToBool();

                            if (isOpen) {//neu isOpen == true moi render
                                var q = tree.InitSubActionItem(subActionsGroup, i);
                                Vector3 pos = Vector3.zero;
                                int sizeM;
                                // The new row is already a child, so childCount - 2 is the
                                // previous sibling. The row goes one step below that sibling,
                                // scaled by the sibling's size, or below this row's origin for the
                                // first child. Example: marginY 30 and a sibling at y -30 with
                                // size 2 give y -90.
                                if (subActionsGroup.childCount > 1) {
                                    var ad = subActionsGroup.GetChild(subActionsGroup.childCount - 2).GetComponent<QuestActionItem>();
                                    pos = ad.transform.localPosition;
                                    sizeM = ad.size;
                                } else {
                                    sizeM = size;
                                }


                                q.transform.localPosition = pos + tree.marginY * Vector3.down * sizeM;
                                q.SetData(json[i]);


                                if (json[i].ContainsKey("display")) {
                                    q.size = 1;
                                } else {
                                    // Rows without a display string hide their text and take no
                                    // vertical space.
                                    q.displayGroup.gameObject.SetActive(false);
                                    q.size = 0;
                                }

                                if (!q.isFinished) {

                                    q.AddEffectNewAction();
                                }

                                // This row grows by the child's size, and the parent moves the
                                // rows after this one by the same amount.
                                size += q.size;

                                //update cac trang khac
                                if (parent != null && q != null) {
                                    parent.UpdateChildsSize(this, q.size);
                                } else {
                                    Debug.LogError("loooooooooooi o day ne");
                                }


                                add = true;
                            }
                        }


                    }

                    //neu ko co chit quest mo` moi bo qua
                    if (add) {
                        // After rows are added, the tree resumes one real-time second later, and
                        // the rest of this method is skipped on this pass.
                        GameManager.instance.StartDelayRealtime(1f, () => {
                            tree.ApplyUpdateQuestData(data);
                        });
                        return;
                    }
                } else {
                    // When no new rows are needed, the children are removed only if every action
                    // has isFinished set to true. An action without the key keeps them.
                    bool removeSubQuest = true;
                    for (int i = 0; i < json.Count; i++){
                        if (!json[i].ContainsKey("isFinished") || !(bool)json[i]["isFinished"]) {
                            removeSubQuest = false;
                        }
                    }

                    if (removeSubQuest) {
                        ClearSubActions();
                    }
                }
            }


            string displayLog = string.Empty;
            if (data.ContainsKey("display")) {
                displayLog = ConfigManager.instance.GetQuestString(data["display"].ToString());
            }


            //gan du lieu
            isOpen = data["isOpen"].ToBool();

            // The completion effect plays only once, because finishToogle.value is set here and
            // later calls take the first branch. Rows without a display string go straight to the
            // tree.
            if (!string.IsNullOrEmpty(displayLog) && isFinished && !finishToogle.value) {//quest da xong
                finishToogle.value = true;
                Transform check = finishToogle.transform.FindChild("Check");

                check.GetComponent<UISprite>().alpha = 1;

                check.GetComponent<TweenScale>().enabled = true;
                particlePref.gameObject.SetActive(true);
                GameManager.instance.StartDelayRealtime(1f, () => {
                    AddEffectDoneAction();
                });

                UpdateDisplayData();//cap nhat du lieu
            } else {
                tree.ApplyUpdateQuestData(data);
            }
        }
    }

    /// <summary>
    /// Moves every sibling after item down by deltaSize steps of marginY; rows before item stay
    /// where they are. Example: deltaSize -2 with marginY 30 moves the later rows up 60.
    /// </summary>
    public void UpdateChildsSize(QuestActionItem item, int deltaSize) {

        bool check = false;
        for (int i = 0; i < subActionsGroup.childCount; i++) {
            Transform q = subActionsGroup.GetChild(i);
            if (q == null) {
                continue;
            }

            if (q.GetComponent<QuestActionItem>() == item) {
                check = true;
            } else {
                if (check) {
                    if (tree != null) {
                        q.localPosition += Vector3.down * deltaSize * tree.marginY;
                    }
                }
            }
        }
    }



    /// <summary>
    /// Fades every UI rect under this row to half alpha over 0.5 seconds. Only the first rect's
    /// tween resumes the tree, so it continues once.
    /// </summary>
    public void AddEffectDoneAction() {
        UIRect[] rects = GetComponentsInChildren<UIRect>();
        TweenAlpha twen = rects[0].GetComponent<TweenAlpha>();
        foreach (UIRect rect in rects) {
            TweenAlpha tw = TweenAlpha.Begin(rect.gameObject, 0.5f, 0.5f);

            if (rect == rects[0]) {
                EventDelegate.Add(tw.onFinished, () => {
                    tree.ApplyUpdateQuestData(data);
                });
            }
        }
    }

    /// <summary>
    /// The from, to and duration set after Begin replace Begin's arguments. Each element fades from
    /// 0.2 to 1 over two unscaled seconds on the tree's curve, and each tween component is
    /// destroyed when it finishes.
    /// </summary>
    public void AddEffectNewAction() {
        finishToogle.value = false;
        UIRect[] rects = displayGroup.GetComponentsInChildren<UIRect>();
        foreach (UIRect rect in rects) {
            var twen = TweenAlpha.Begin(rect.gameObject, 1 * rect.alpha, 0.2f * rect.alpha);
            twen.from = 0.2f;
            twen.to = 1f;
            twen.ignoreTimeScale = true;
            twen.duration = 2f;
            twen.animationCurve = tree.animCurve;
            EventDelegate.Add(twen.onFinished, () => {
                Destroy(twen);
            });
        }
    }


    public void SetText(string text) {
        this.text.text = text;
    }

    /// <summary>
    /// Resets size to 1. With no display key, size becomes 0 and the method returns before text,
    /// toggle or active state change.
    /// </summary>
    public void SetData(JsonData data) {
        this.data = data;

        size = 1;
        if (!data.ContainsKey("display")) {
            size = 0;
            return;
        }

        string questDisplay = ConfigManager.instance.GetQuestString(data["display"].ToString());
        bool isOpen = data["isOpen"].ToBool();

        isFinished = data.ContainsKey("isFinished") && data["isFinished"].ToBool();
        finishToogle.value = isFinished;
        // The remaining count is appended only while the action is unfinished and the count is
        // positive.
        if (!isFinished && data.ContainsKey("remaining") && (int)data["remaining"] > 0) {
            Debug.Log(data.ToJson());
            int remaining = int.Parse(data["remaining"].ToString());
            string display = string.Concat(": [fffaf0]", ConfigManager.GetGUIString("Remain"), "[-] : [79faff]", "" + remaining, "[-]");
            questDisplay += display;
        }

        if (!isFinished && data.ContainsKey("startTime")) {

            // Time left is the target time minus the seconds since startTime, split into whole
            // minutes and seconds. Example: target 300 and 75.4 seconds elapsed leave 224.6, shown
            // as 3m44s. FloorToInt rounds down, so -10 seconds shows as -1m50s in the other
            // colour.
            var distance = Time.time - data["startTime"].ToFloat();
            var times = data["target"]["time"].ToFloat();

            var timeRemain = times - distance;
            var minute = Mathf.FloorToInt(timeRemain / 60);
            var seconds = Mathf.FloorToInt(timeRemain - minute * 60);

            string t = string.Empty;
            if (timeRemain >= 0) {
                t = ": [79faff]" + minute + "m" + seconds + "s";
            } else {
                t = ": [00ff00]" + minute + "m" + seconds + "s";
            }

            questDisplay = string.Concat(questDisplay, t);
        }
        text.text = "[ffff00]" + questDisplay;


        //enable or disable child item
        gameObject.SetActive(isOpen);
        //enable or disable icon UI 
        if (data.ContainsKey("icon")) {
            icon.gameObject.SetActive(true);
            icon.spriteName = (string)data["icon"];
            // The icon sits 30 units past the right end of the label, based on the label's current
            // width.
            icon.transform.localPosition = new Vector3(text.transform.localPosition.x + (text.width) + 30, icon.transform.localPosition.y, 0);
        } else {
            icon.gameObject.SetActive(false);
        }

        // Finished rows are drawn at half alpha, the level AddEffectDoneAction fades to.
        if (isFinished) {
            UIRect[] rects = GetComponentsInChildren<UIRect>();
            foreach (UIRect rect in rects) {
                rect.alpha = 0.5f;
            }
        }
    }

    /// <summary>
    /// Rebuilds the label from data. Outside the Base room, the first call stamps startTime with
    /// the current time, so the countdown starts there; in Base the stamp is released so the next
    /// room restarts it. A negative remainder shows failed instead of a time.
    /// </summary>
    public void UpdateDisplayData() {
        if (!data.ContainsKey("display")) {
            return;
        }
        string questDisplay = ConfigManager.instance.GetQuestString(data["display"].ToString());

        if (data.ContainsKey("remaining")) {
            int remaining = int.Parse(data["remaining"].ToString());
            if (remaining > 0) {
                string display = string.Concat(": [fffaf0]", ConfigManager.GetGUIString("Remain"), "[-] : [79faff]", "" + remaining, "[-]");
                questDisplay += display;
            }
        }

        if (!isFinished && data.ContainsKey("startTime")) {

            if (Room.instance.roomData.name != "Base") {
                if (!startTimer) {
                    data["startTime"] = Time.time;
                    startTimer = true;
                }

                var distance = Time.time - data["startTime"].ToFloat();
                var times = data["target"]["time"].ToFloat();

                var timeRemain = times - distance;
                var minute = Mathf.FloorToInt(timeRemain / 60);
                var seconds = Mathf.FloorToInt(timeRemain - minute * 60);

                string t = string.Empty;
                if (timeRemain >= 0) {
                    t = ": [79faff]" + minute + "m" + seconds + "s[-] Remaining";
                } else {
                    t = ": [ff0000]failed![-]";
                }

                questDisplay = string.Concat(questDisplay, t);
            } else {
                if (startTimer) {
                    startTimer = false;
                }
            }

        }
        text.text = "[ffff00]" + questDisplay;

        if (data.ContainsKey("icon")) {
            icon.gameObject.SetActive(true);
            icon.spriteName = (string)data["icon"];
            icon.transform.localPosition = new Vector3(text.transform.localPosition.x + (text.width) + 30, icon.transform.localPosition.y, 0);
        } else {
            icon.gameObject.SetActive(false);
        }
    }

    void UpdateTimingValue() {
    }
    /// <summary>
    /// Destroy takes effect at the end of the frame, so childCount stays fixed while the loop runs.
    /// Size falls back to this row's own line, and the parent shifts later siblings by the
    /// difference. Example: size 4 with a display becomes 1, moving siblings by -3 steps, which is
    /// upward.
    /// </summary>
    public void ClearSubActions() {
        int oldSize = size;


        //xoa cac object thua di
        if (subActionsGroup.childCount > 0) {
            for (int i = 0; i < subActionsGroup.childCount; i++) {
                Destroy(subActionsGroup.GetChild(i).gameObject);
            }
        }

        size = (data.ContainsKey("display")) ? 1 : 0;

        int deltaX = (-oldSize + size);
        if (parent != null) {
            parent.UpdateChildsSize(this, deltaX);

        } else {
            Debug.Log("zzzzzzzzzzz");
        }

    }
    /// <summary>
    /// Instantiates tree.questActionItemPref at unit scale, leaves it parented under the given
    /// transform and returns its QuestActionItem.
    /// </summary>
    public QuestActionItem InitSubActionItem(Transform parent, int index) {
        var itemPref = (GameObject)Instantiate(tree.questActionItemPref);
        itemPref.transform.parent = subActionsGroup;
        itemPref.transform.localScale = Vector3.one;
        itemPref.transform.parent = parent;
        return itemPref.GetComponent<QuestActionItem>();
    }
}
