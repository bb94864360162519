/*
 * Chest that shows an interact label while the character overlaps it and opens once on the
 * interact input. Opening switches sprites, removes its collider, updates achievements and may
 * drop a quest material. It then drops either an item card or coins/materials, plus a key if the
 * room still owes one from chests. Config is read lazily by GameObject name in the first Update
 * unless setData has already run. The item chance rises when the player's card count lags behind
 * main-quest progress. Inside the item roll, each config entry is weighted by how many of its
 * cards are still unobtained. Labels are coordinated through GUIManager so that only one chest's
 * label is current at a time.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System;
using System.Collections.Generic;

public class Coffer : MonoBehaviour
{
    /// <summary>
    /// Prefab for the label, created lazily on the first overlap with the character.
    /// </summary>
    public GameObject openLabelPref;
    /// <summary>
    /// Parented under the in-game UI rather than the chest, so OnDestroy removes it explicitly.
    /// </summary>
    public GameObject openLabel;
    public SpriteRenderer closeSprite;
    public SpriteRenderer openSprite;
    public SpriteRenderer glowSprite;
    /// <summary>
    /// This chest's entry from coffersConfig; CofferDrop reads its itemRate table.
    /// </summary>
    public JsonData data;

    //If is openned, don't drop items again
    public bool openned;

    TweenScale tw;

    protected Collider2D charCollider;

    protected bool isLocked;

    //item drop setting - min, max
    public int coinCount = 10;

    /// <summary>
    /// Stored as a fraction; setData divides the config percentage by 100.
    /// </summary>
    public float coinRate = 1;

    public string displayName;

    /// <summary>
    /// Lets Update load config only when setData has not already been called.
    /// </summary>
    bool isDataSet;

    public virtual void Start()
    {
        // Label text is looked up in the GUI strings by this object's name.
        displayName = ConfigManager.guiStrings[gameObject.name].ToString();
        // Applies the value set in the inspector, so a chest placed already open starts with the
        // open sprites and no collider.
        SetStatus(openned);
    }

    /// <summary>
    /// Example: coinCount [5, 10] yields 5 to 9 coins, because integer Range excludes the maximum,
    /// and coinRate 30 becomes 0.3. Null data keeps the defaults.
    /// </summary>
    public void setData(JsonData jd)
    {
        isDataSet = true;
        data = jd;
        if (data != null)
        {
            coinCount = UnityEngine.Random.Range((int)data["coinCount"][0], (int)data["coinCount"][1]);
            coinRate = data["coinRate"].ToFloat() / 100f;
        }
    }

    public void SetStatus(bool openned)
    {
        this.openned = openned;
        closeSprite.gameObject.SetActive(!openned);
        openSprite.gameObject.SetActive(openned);
        glowSprite.gameObject.SetActive(openned);
        // With the collider gone, Update's checks hide the label and stop the chest reacting to
        // further input.
        if (openned)
            Destroy(GetComponent<Collider2D>());
    }

    //Open Item at 2/3 height
    Vector3 GetOpenPosition()
    {
        // Open calls this after SetStatus has scheduled the collider's removal. It still works
        // within that frame because Destroy is deferred, but it requires a BoxCollider2D.
        return transform.position + Vector3.up * ((BoxCollider2D)GetComponent<Collider2D>()).size.y * 2f / 3f;
    }

    /// <summary>
    /// The order is: mark opened, then achievements, then the subclass hook, then the quest
    /// material, then the main drop, then the key, then the sound.
    /// </summary>
    public void Open()
    {
        if (openned) return;

        SetStatus(true);

        if (ConfigManager.achievementsData["currentAchievements"].ContainsKey( "Open10ChestInOnePlayThrough" )){
            AchievementManager.instance.UpdateAchievement("Open10ChestInOnePlayThrough",1);
        }
        if (ConfigManager.achievementsData["currentAchievements"].ContainsKey( "Open100Chests" )){
            AchievementManager.instance.UpdateAchievement("Open100Chests",1);
        }

        // Subclasses react here before any loot spawns.
        OnOpenObject(true);

        //If in quest, and is collecting misc, drop the quest material
        if (QuestManager.instance!=null && QuestManager.instance.collecting) {
            if (QuestManager.instance.collectingType == "misc") {
                string material;
                // The out parameter receives the material to drop only when the quest manager
                // allows one.
                if (QuestManager.instance.CanChessDropQuestCollectingMaterial(out material)) {

                    GameManager.instance.DropMaterial(gameObject.transform.position,material);

                }
            }else if (QuestManager.instance.collectingType == "card") {
                
            }
        }
        // Passing true allows an item roll; any failure along the way ends in coins or materials.
        CofferDrop(true);

        // A positive counter means the room still owes a key from chests. Zeroing it limits that
        // to one key.
        if (Room.instance.roomData.spawnByChessCount > 0)
        {
            GameManager.instance.CreateItem(GetOpenPosition(), ItemEnum.KEY);
            Room.instance.roomData.spawnByChessCount = 0;
        }

        SoundManager.Play3dSound(gameObject, "Sounds/SFX/open_chest");

        
    }

    /// <summary>
    /// Splits the same coinCount between two rewards: materials using the chest drop rates, or that
    /// many coins.
    /// </summary>
    void DropCoinMat(){
        var rdFlag = PseudoRandom.instance.GetRandomChange("MatDropChance", 50);
        if (rdFlag)
        {
            GameManager.instance.DropMaterials(GetOpenPosition(), coinCount, ConfigManager.MaterialDropRateConfig["chest"]);
            
        }
        else
        {
            GameManager.instance.dropCoin(GetOpenPosition(), coinCount, 1f, isLeastCount : true);
        }
    }

    /// <summary>
    /// Returns the chance of coins instead of an item, raising the item share when owned cards fall
    /// behind the amount expected for the current main quest.
    /// </summary>
    float GetActualCoinRate(){

        // Despite its name, this holds the base item share.
        float actualRate = 1-coinRate;

        //根据已获得的卡牌数量和任务进度与总卡牌数量和任务进度比较需要调整抽到金币的系数

        int totalCard = ConfigManager.instance.GetTotalCard();
        int maxMainQuest = (int)ConfigManager.MaterialDropRateConfig["mainQuest"]["maxQuestIndex"];
        float expectCardPerQuest = (float)totalCard/(float)maxMainQuest;
        int currentQuest = (int)ConfigManager.instance.questData["main"]["index"];
        // Quest index is zero-based, so +1 counts the current quest as reached.
        float expectCard = expectCardPerQuest*(1+currentQuest);

        float deltaCard = expectCard - ConfigManager.instance.GetCurrentCard();
        Debug.Log("EXPECT : "+expectCard+" - DELTA : "+deltaCard);
        // The shortfall is clamped to 0..10, so the item share is boosted by at most 1.5×.
        if (deltaCard<0){
            deltaCard=0;
        }
        if (deltaCard>10){
            deltaCard=10;
        }

        // Example: coinRate 0.3 gives an item share of 0.7. With 60 cards, 10 quests and quest
        // index 2, 18 cards are expected; owning 12 leaves a shortfall of 6, so 0.7 × 1.3 = 0.91
        // and the coin rate is 0.09.
        float itemRate = actualRate*(1+(float)deltaCard/20);

        float coinRateNew = 1-itemRate;
        if (coinRateNew>1){
            coinRateNew = 1;
        }
        if (coinRateNew<0){
            coinRateNew = 0;
        }
        return coinRateNew;
    }

    void CofferDrop(bool includeItem)
    {
        if (includeItem)
        {
            // Continuing the example: (1 - 0.09) × 100 = 91, clamped to 80. Every chest therefore
            // rolls between 5 and 80 percent for an item.
            var itemRate = (1-GetActualCoinRate())*100;
            if (itemRate>80){
                itemRate = 80;
            }
            if (itemRate<5){
                itemRate = 5;
            }
            Debug.Log("ACTUAL RATE : "+itemRate);
            // The PseudoRandom key includes the chest name, so each chest type keeps its own
            // sequence.
            includeItem = PseudoRandom.instance.GetRandomChange(name+"_ItemDropChance", itemRate);
		}else{
            includeItem = false;
        }

        //Award 
        if (name.Contains("ChallengerChest")){
            includeItem = true;
        }

        if (!includeItem)
        {
            DropCoinMat();
        }
        else
        {
            // Per-id owned and total card counts, filled during weighting and read again when a
            // combined key is split.
            Dictionary<string,int> _cardObtainedCount = new Dictionary<string, int>();
            Dictionary<string,int> _cardTotalCounts = new Dictionary<string, int>();
            float totalRate = 0;
            float accRate = 0;
            // Keys are single item ids or ids joined by '-'; values are base rates.
            var itemRateData = data["itemRate"];
            var tempQuestItemDropRates = new float[itemRateData.Count];
            var ci = 0;
            
            //ratedata is a dictionary JSON have data like birdCard,fishCard,iceFlowerCard
            foreach (string key in ((IDictionary)itemRateData).Keys)
            {
                float rate = 0;
                var totalCardCount = 0;
                var cardCount = 0;

                if (key.Contains("-")) {
                    //Multi rate
                    var itemIds = key.Split('-');
                    for (var i = 0; i < itemIds.Length; i++) {
                        string itemId = itemIds[i];
                        int tempTC,tempCOC;
                        ConfigManager.GetObtainItemRateById(itemId,out tempCOC, out tempTC);
                        // Add requires every id to appear in only one key of itemRate.
                        _cardTotalCounts.Add(itemId,tempTC);
                        _cardObtainedCount.Add(itemId,tempCOC);
                        totalCardCount+=tempTC;
                        cardCount+=tempCOC;
                    }
                    

                }else{
                    string itemId = key;
                    int tempTC,tempCOC;
                    ConfigManager.GetObtainItemRateById(itemId,out tempCOC, out tempTC);
                    _cardTotalCounts.Add(itemId,tempTC);
                    _cardObtainedCount.Add(itemId,tempCOC);
                    totalCardCount+=tempTC;
                    cardCount+=tempCOC;

                }

                // Base rate scaled by the unowned fraction. Example: rate 10 with 3 of 12 cards
                // owned gives 10 × 0.75 = 7.5. A fully collected entry weighs 0.
                rate = itemRateData[key].ToFloat() * (1-(cardCount*1f/totalCardCount*1f));
                tempQuestItemDropRates[ci] = rate;
                totalRate += rate;
                ci ++;
            }
            
            bool dropSomething = false;
            // Roulette selection: a point in [0, totalRate] is matched against consecutive slices
            // of the weights.
            var rd = UnityEngine.Random.value * totalRate;
            ci = 0;
            for (; ci < tempQuestItemDropRates.Length; ci++)
            {
                var _rate = tempQuestItemDropRates[ci];
                // Zero-weight entries are skipped; since their slice is empty, accRate is
                // unchanged.
                if (_rate > 0)
                {
                    if (rd >= accRate && rd < accRate + _rate)
                    {
                        // The slot index equals the key index because the weights were built in
                        // the same key order.
                        string itemId = itemRateData.GetKeyByIndex(ci);
                        //If rate is composed of two different item, calc the ratio to select one
                        if (itemId.Contains("-")) {
                            var itemIds = itemId.Split('-');
                            float totalItemDropRate = 0;
                            foreach (var xitemId in itemIds) {
                                float tempRate = (1-(_cardObtainedCount[xitemId]*1f)/(_cardTotalCounts[xitemId]*1f));
                                totalItemDropRate += tempRate;
                            }

                            Debug.Log (itemIds[0]+" : "+_cardObtainedCount[itemIds[0]]+" / "+_cardTotalCounts[itemIds[0]]);
                            Debug.Log (itemIds[1]+" : "+_cardObtainedCount[itemIds[1]]+" / "+_cardTotalCounts[itemIds[1]]);

                            // Only the first two ids are used. The first is chosen with
                            // probability equal to its share of the remaining cards. Example: 8
                            // left of the first and 2 left of the second give 0.8.
                            float itemDropRateRate = (_cardTotalCounts[itemIds[0]] - _cardObtainedCount[itemIds[0]]) * 1f
                                 / (_cardTotalCounts[itemIds[0]] - _cardObtainedCount[itemIds[0]] + _cardTotalCounts[itemIds[1]] - _cardObtainedCount[itemIds[1]]) * 1f ;
                            var _rd = UnityEngine.Random.value;
                            Debug.Log("RATE "+itemDropRateRate+" -  rdValue "+_rd);
                            if (_rd < itemDropRateRate)
                            {
                                itemId = itemIds[0];
                            }else{
                                itemId = itemIds[1];

                            }
                            
                        }

                        dropSomething = true;
                        // Passes the item type only; dropItem resolves a concrete id.
                        dropItem(itemId, null);
                        break;
                    }
                    accRate += _rate;
                }
            }
            if (!dropSomething)
            {
                // Reached when no slice matched, for example when every weight is 0.
                DropCoinMat();
            }
        }
    }

    public virtual void OnLocked()
    {
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/GUI_SFX/gui_cancel", false, true, -1f);
    }

    /// <summary>
    /// itemTypeId selects the category; a non-null itemId would bypass the lookup.
    /// </summary>
    void dropItem(string itemTypeId, string itemId)
    {
        //if itemId is not null, always drop the item
        if (itemId == null)
        {
            itemId = GameManager.instance.GetDropableItemId(itemTypeId);
        }
        if (itemId == null)
        {
            // No droppable item of that type: retry without an item roll, which gives other chests
            // coins or materials.
            CofferDrop(false);
        }
        else
        {
            // The particle effect is parented to the chest at local origin with the coffer sorting
            // order, and then the item card is created under the chest.
            GameObject pu = Instantiate(GUIManager.instance.cofferItemParticle) as GameObject;
            pu.gameObject.AddComponent<ParticleAnimator>();
            pu.transform.parent = transform;
            pu.SetSortingOrder(GUIManager.SORTING_ORDER_COFFER);
            pu.transform.localPosition = Vector3.zero;
            pu.transform.localScale = Vector3.one;
            pu.transform.localRotation = Quaternion.Euler(Vector3.zero);

            GameManager.instance.CreateItemCard(itemId, transform);

        }
    }

    IEnumerator InitCoins()
    {
        for (var i = 0; i < coinCount; i++)
        {
            GameManager.instance.CreateItem(GetOpenPosition() + Vector3.right * UnityEngine.Random.Range(-1f, 1f), ItemEnum.COIN);
            yield return new WaitForSeconds(0.1f);
            if (i == coinCount - 1)
            {
                glowSprite.gameObject.SetActive(false);
            }
        }
    }

    IEnumerator CreateCoinDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
    }

    /// <summary>
    /// Only a collider named "Character" counts.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.name == "Character")
        {
            charCollider = collider;
            // The label is built once; later entries reuse it and restart its scale tween.
            if (openLabel == null)
            {
                GameObject label = (GameObject)GameObject.Instantiate(openLabelPref);
                openLabel = label;
                openLabel.transform.parent = UIIngame.instance.bottomLeft;
                openLabel.transform.localScale = Vector3.one;
                tw = openLabel.GetComponentInChildren<TweenScale>();
                // When the tween finishes playing in reverse, the label is deactivated; this is
                // how hiding completes.
                EventDelegate.Add(tw.onFinished, () =>
                {
                    if (tw.direction == AnimationOrTween.Direction.Reverse)
                    {
                        openLabel.SetActive(false);
                    }
                });
                UpdateTextPosition();
            }
            else
            {
                openLabel.SetActive(true);
                tw.ResetToBeginning();
                tw.PlayForward();
            }
            openLabel.GetComponent<InputGUI>().targetLabel.text = (!string.IsNullOrEmpty(displayName))?displayName:gameObject.name;
            // Another chest's visible label is shrunk and queued so that this one becomes the
            // current label.
            if (GUIManager.instance.currentOpenLabel != null && GUIManager.instance.currentOpenLabel != openLabel)
            {
                if (GUIManager.instance.currentOpenLabel.GetComponentInChildren<TweenScale>() != null)
                {
                    GUIManager.instance.currentOpenLabel.GetComponentInChildren<TweenScale>().PlayReverse();
                }
                GUIManager.instance.openLabelQueue.Add(GUIManager.instance.currentOpenLabel);
            }

            // This label might have been queued by a different chest; it is taken off the queue
            // before becoming current.
            if (GUIManager.instance.openLabelQueue.Contains(openLabel))
            {
                GUIManager.instance.openLabelQueue.Remove(openLabel);                
            }

            GUIManager.instance.currentOpenLabel = openLabel;
            openLabel.SetActive(true);
        }
    }

    /// <summary>
    /// If this label was only queued, it is just dequeued. If it is current, it is cleared and
    /// reverse-played, and the finish callback hides it.
    /// </summary>
    void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.name == "Character")
        {
            if (GUIManager.instance.openLabelQueue.Contains(openLabel))
            {
                GUIManager.instance.openLabelQueue.Remove(openLabel);
            }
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
                        // The tween may have disabled itself after finishing, so it is re-enabled
                        // before reversing.
                        tw.enabled = true;
                        tw.PlayReverse();
                    }
                }
            }
            charCollider = null;
        }
    }
    /// <summary>
    /// Places the label at the top edge of a BoxCollider2D, or at the chest origin otherwise,
    /// converted from world space to the NGUI position.
    /// </summary>
    void UpdateTextPosition()
    {
        if (Camera.main == null) return;
        if (openLabel == null) return;
        if (!openLabel.gameObject.activeSelf) return;

        //local position to coffer
        Vector3 pos = Vector3.zero;
        if (GetComponent<Collider2D>() is BoxCollider2D) {
            var tempBoxCollider = (BoxCollider2D)GetComponent<Collider2D>();
            pos = Vector3.up*(tempBoxCollider.offset.y+tempBoxCollider.size.y/2);
        }

        Vector3 textPos = UIIngame.GetNGUIPosFromWorldPos(transform.position+pos);

        openLabel.transform.position = textPos;
    }

    /// <summary>
    /// The first three checks hide the label and end the frame when the controller is locked, the
    /// character's collider is disabled, or this chest's collider is gone (for example after
    /// opening).
    /// </summary>
    virtual public void Update()
    {
        if (charCollider != null && CharController.lockController)
        {
            OnTriggerExit2D(charCollider);
            return;
        }
        if (charCollider != null && !charCollider.enabled)
        {
            OnTriggerExit2D(charCollider);
            return;
        }
        if (charCollider != null)
        {
            if (GetComponent<Collider2D>() == null || !GetComponent<Collider2D>().enabled)
            {
                OnTriggerExit2D(charCollider);
                return;
            }
        }

        //Set data
        if (!isDataSet)
        {
            // Config is keyed by GameObject name, so the name must match an entry in
            // coffersConfig.
            setData(ConfigManager.coffersConfig["coffers"][gameObject.name]);
        }

        UpdateTextPosition();

        if (GetComponent<Collider2D>() != null)
        {

            // Only the chest whose label is current reacts, so one press opens at most one of
            // several overlapping chests.
            if (openLabel != null && openLabel.activeSelf && openLabel == GUIManager.instance.currentOpenLabel)
            {
                if (!CharController.lockController)
                {
                    // && binds tighter than ||, so either the Interact key or the joystick action
                    // (when that instance exists) triggers it.
                    if (KeyManager.GetButtonDown("Interact") || Joystick_button.instance != null && Joystick_button.instance.Joystick_action)
                    {
                        if (isLocked)
                        {
                            OnLocked();
                        }
                        else
                        {
                            Open();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Empty hook; Open calls it with true after achievements and before any drop.
    /// </summary>
    virtual public void OnOpenObject(bool interact){

    }

    void OnDestroy()
    {
        if (openLabel != null)
        {
            Destroy(openLabel.gameObject);
        }
    }
}
