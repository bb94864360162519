/*
 * Shows the crafting recipe for one target item and performs the craft. renderLists builds the
 * target card, its skill slots, a card for the item equipped in the matching slot, and one column
 * of material cards per recipe entry. It also decides whether crafting is allowed from owned
 * counts and gold. Holding Dash swaps the stats comparison from material-versus-target to
 * equipped-versus-target and cross-fades the two panels. Attack runs Craft, which spends materials
 * and coin, adds the result, and starts the consume and spin animations. The spin's completion
 * callback shows a message; when that message fades out, the screen returns to CraftInv. isCrafted
 * and isPlayingAnimCraft gate input throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class ScreenCraftingBlueprint : ScreenBase
{
	public GameObject listContainer;

	public List<ListCraftMats> lists;

	public GameObject listItemInvCardPrefab;

	public GameObject listItemInvCardMatsPrefab;

	public GameObject listPrefab;

	public GameObject invCardPrefab;

	public GameObject targetCardContainer;

	public TooltipBase targetCard;

	public GameObject equippedCardContainer;

	public TooltipBase equippedCard;

	public UILabel costLabel;

	public CustomButton btnCraft;

	public CustomButton btnHelp;

	public CustomButton btnShowEquipped;

	/// <summary>
	/// Set by renderLists; Update, OnKeyPressed, ConsumeMats and onSpinComplete all read it
	/// afterwards.
	/// </summary>
	public string targetItemId;

	/// <summary>
	/// Item in the equipped slot that matches the target's type. A null or empty value means there
	/// is no equipped card and no Dash comparison.
	/// </summary>
	private string equippedItemId;

	public TweenScale twnScaleCard;

	public TweenScale twnScaleBG;

	public TweenAlpha twnAlphaBG0;

	public UITexture textureBG0;

	public TweenPosition twnPosCraft;

	/// <summary>
	/// OnEnable restores this local position to targetCardContainer, undoing the move made by
	/// twnPosCraft during a craft.
	/// </summary>
	public Vector3 oriCradPos;

	/// <summary>
	/// Last non-misc material seen by renderLists. Update compares it against the target again when
	/// Dash is released.
	/// </summary>
	private string matItemId = string.Empty;

	/// <summary>
	/// Result of ConfigManager.IsCraftingCardExist for the target. While true, Craft returns before
	/// spending anything.
	/// </summary>
	private bool targetCardExist;

	public UILabel cardExistLabel;

	public new static ScreenCraftingBlueprint instance;

	public Transform StatsCompareGroup;

	public GameObject StatCompareItemPref;

	/// <summary>
	/// Horizontal spacing in local units between material columns. renderLists also uses it to
	/// center the row.
	/// </summary>
	private float listWidth = 242f;

	private UIPanel panelListContainer;

	private UIPanel panelEquippedCard;

	public ParticleSystem particleCraftSuccess;

	public GameObject particleCraftSuccessPrefab;

	public GameObject particleSpawnMatPrefab;

	/// <summary>
	/// True while Dash is held; it steers the fade direction in UpdateShowCompare.
	/// </summary>
	private bool compareToEquipped;

	public UILabel lbNotice;

	public GameObject skillTip;

	/// <summary>
	/// Whether the player's gold covers the craft cost. Craft uses it to choose which feedback to
	/// flash when crafting is refused.
	/// </summary>
	private bool enoughNuts;

	/// <summary>
	/// Reassigned for each non-misc material, so it holds the result of the last such material
	/// checked.
	/// </summary>
	private bool isUsing;

	/// <summary>
	/// Last material found in the equipped list. Craft swaps it for the crafted item in that list.
	/// </summary>
	private string usingItem;

	public SkillButton[] skillSlots;

	public UIGrid skillGroup;

	/// <summary>
	/// Stays -1 when the target has no skills, which makes Update skip left/right skill navigation.
	/// </summary>
	private int currentSkillIndex = -1;

	private bool hasEquippedItem;

	/// <summary>
	/// renderLists sets this to true, then clears it if any material is short or gold is short.
	/// </summary>
	private bool isCraftReady;

	public UILabel labelMessage;

	public TweenAlpha twnAlpha_labelMessage;

	/// <summary>
	/// Set once Craft succeeds. It blocks a second craft, and it lets the message fade-out return
	/// to CraftInv.
	/// </summary>
	public bool isCrafted;

	public TweenScale twnScaleMessage;

	/// <summary>
	/// True from PlayAnimCraft until 2 real seconds after the spin completes. OnKeyPressed swallows
	/// every key meanwhile.
	/// </summary>
	private bool isPlayingAnimCraft;

	protected override void Awake()
	{
		base.Awake();
		instance = this;
		if (particleCraftSuccess == null)
		{
			// When no particle is assigned, one is spawned under the target card container and put
			// on the UI3D layer.
			particleCraftSuccess = targetCardContainer.InstantiatePrefab<ParticleSystem>(particleCraftSuccessPrefab);
			particleCraftSuccess.gameObject.layer = LayerMask.NameToLayer("UI3D");
		}
		particleCraftSuccess.gameObject.SetActive(false);
		// The label tween is created if missing. Its onFinished callback drives a two-phase
		// show-then-hide cycle for messages.
		twnAlpha_labelMessage = labelMessage.gameObject.GetOrAddComponent<TweenAlpha>();
		EventDelegate.Add(twnAlpha_labelMessage.onFinished, onComplete_twnAlpha_labelMessage);
		EventDelegate.Add(twnAlphaBG0.onFinished, onComplete_twnAlphaBG0);
		twnAlpha_labelMessage.enabled = false;
		labelMessage.alpha = 0f;
		// Both containers get a UIPanel so UpdateShowCompare can fade them as whole groups.
		panelListContainer = NGUITools.AddMissingComponent<UIPanel>(listContainer);
		panelEquippedCard = NGUITools.AddMissingComponent<UIPanel>(equippedCardContainer);
	}

	public override void firstTimeInit()
	{
		base.firstTimeInit();
		onEscapePressed = (OnEscapePressed)Delegate.Combine(onEscapePressed, new OnEscapePressed(_onEscapePressed));
		// Button labels are refreshed whenever the control scheme changes, and once right away.
		KeyManager.instance.onControlsChange += updateButtons;
		updateButtons();
		// Tutorial 4a opens only the first time. Adding "Craft" to guidedObjects records that it
		// was shown.
		if (!ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("Craft"))
		{
			TutorialManager.instance.InitTutorial("4a");
			ConfigManager.InventoryPlayerConfig["guidedObjects"].Add("Craft");
		}
	}

	private void updateButtons()
	{
		btnShowEquipped.actionName = ConfigManager.GetGUIString("buttonShowEquipped");
		// These button names match the KeyManager actions polled in Update and OnKeyPressed.
		btnShowEquipped.buttonName = "Dash";
		btnHelp.actionName = ConfigManager.GetGUIString("help");
		btnHelp.buttonName = "Interact";
		btnCraft.actionName = ConfigManager.GetGUIString("CRAFTING");
		btnCraft.buttonName = "Attack";
	}

	private bool _onEscapePressed()
	{
		// Escape is ignored only while a craft has happened and its animation is still running. In
		// every case the method returns true.
		if (!isCrafted || !isPlayingAnimCraft)
		{
			GUIManager.instance.showScreen(SCREEN.CraftInv);
			if (ScreenCraftInv.instance != null)
			{
				ScreenCraftInv.instance.UpdateDisplayData();
			}
		}
		return true;
	}

	private void UpdateShowCompare()
	{
		if (compareToEquipped)
		{
			// Alpha changes at 5 units per second and is clamped to the range 0.2 to 1. The list
			// panel's alpha is 1.2 minus the card's, so it runs from 1.0 down to 0.2. At 60 fps
			// each step is about 0.083, so a full fade takes about 0.16 seconds.
			float cardAlpha = panelEquippedCard.alpha + RealTime.deltaTime * 5f;
			if (cardAlpha > 1f)
			{
				cardAlpha = 1f;
			}
			panelEquippedCard.alpha = cardAlpha;
			panelListContainer.alpha = 1.2f - cardAlpha;
		}
		else
		{
			float cardAlpha = panelEquippedCard.alpha - RealTime.deltaTime * 5f;
			if (cardAlpha < 0.2f)
			{
				cardAlpha = 0.2f;
			}
			panelEquippedCard.alpha = cardAlpha;
			panelListContainer.alpha = 1.2f - cardAlpha;
		}
	}

	protected override void Update()
	{
		base.Update();
		// The comparison toggle only runs when renderLists found an equipped item.
		if (hasEquippedItem)
		{
			UpdateShowCompare();
			if (KeyManager.GetButtonDown("Dash"))
			{
				ShowStatsComparison(equippedItemId, targetItemId);
				compareToEquipped = true;
			}
			if (KeyManager.GetButtonUp("Dash"))
			{
				ShowStatsComparison(matItemId, targetItemId);
				compareToEquipped = false;
			}
		}
		// Interact replays the tutorial only after it has been shown once.
		if (KeyManager.GetButtonDown("Interact") && ConfigManager.InventoryPlayerConfig["guidedObjects"].ContainsString("Craft"))
		{
			TutorialManager.instance.InitTutorial("4a");
		}
		if (currentSkillIndex < 0)
		{
			return;
		}
		// OnSelectSkillSlot ignores out-of-range indices, so the selection stops at either end of
		// the slot row.
		if (KeyManager.GetButtonDown("Move Left"))
		{
			OnSelectSkillSlot(currentSkillIndex - 1);
		}
		if (KeyManager.GetButtonDown("Move Right"))
		{
			OnSelectSkillSlot(currentSkillIndex + 1);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (particleCraftSuccess != null)
		{
			particleCraftSuccess.Stop();
		}
		// Resets the craft-animation state so a re-opened screen starts idle.
		labelMessage.alpha = 0f;
		if (twnScaleCard)
		{
			twnScaleCard.enabled = false;
		}
		if (twnScaleBG)
		{
			twnScaleBG.enabled = false;
		}
		if (textureBG0)
		{
			textureBG0.enabled = false;
		}
		if (twnPosCraft)
		{
			twnPosCraft.enabled = false;
		}
		if (twnAlpha_labelMessage)
		{
			twnAlpha_labelMessage.enabled = false;
		}
		if (twnPosCraft)
		{
			twnPosCraft.enabled = false;
		}
		isCrafted = false;
		isPlayingAnimCraft = false;
		targetCardContainer.transform.localPosition = oriCradPos;
		twnPosCraft.enabled = false;
		// Crafting is only offered in the room named "Base"; elsewhere the notice label is shown
		// instead.
		bool inBase = Room.instance != null && Room.instance.roomData.name == "Base";
		btnCraft.gameObject.SetActive(inBase);
		costLabel.gameObject.SetActive(inBase);
		lbNotice.gameObject.SetActive(!inBase);
		// twnAlphaBG0 fades this texture in after a craft, so it starts hidden.
		textureBG0.alpha = 0f;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Destroys the cards built by renderLists, which creates fresh ones on the next render.
		UnityEngine.Object.Destroy(targetCard.gameObject);
		TutorialManager.instance.FinishStep("4a");
		StatsCompareGroup.gameObject.SetActive(false);
		if (equippedCard != null)
		{
			UnityEngine.Object.Destroy(equippedCard.gameObject);
		}
	}

	/// <summary>
	/// Every card is prepared before any of them plays, so no card shows at its resting spot. Each
	/// card's resting position becomes the tween target, the card is lifted 100 units and hidden,
	/// and that lifted spot becomes the start. Cards then appear in order, 0.05 seconds apart. Six
	/// cards finish about 0.65 seconds after the first one starts.
	/// </summary>
	public IEnumerator PlayAnimSpreadCards()
	{
		for (int j = 0; j < lists.Count; j++)
		{
			for (int k = 0; k < lists[j].items.Count; k++)
			{
				TweenPosition twnPos = lists[j].items[k].gameObject.GetOrAddComponent<TweenPosition>();
				twnPos.duration = 0.4f;
				twnPos.to = lists[j].items[k].transform.localPosition;
				lists[j].items[k].transform.localPosition += Vector3.up * 100f;
				lists[j].items[k].widget.alpha = 0f;
				twnPos.from = lists[j].items[k].transform.localPosition;
				twnPos.ResetToBeginning();
				twnPos.enabled = false;
			}
		}
		for (int i = 0; i < lists.Count; i++)
		{
			for (int l = 0; l < lists[i].items.Count; l++)
			{
				lists[i].items[l].widget.alpha = 1f;
				TweenPosition twnPos2 = lists[i].items[l].gameObject.GetComponent<TweenPosition>();
				twnPos2.enabled = true;
				twnPos2.PlayForward();
				yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(0.05f));
			}
		}
	}

	/// <summary>
	/// Every card's tween starts from its current position and scale and shrinks to 0.3 over 0.4
	/// seconds. The pause between cards uses WaitForSeconds here, while the spread animation uses
	/// CoroutineUtil.WaitForRealSeconds.
	/// </summary>
	public IEnumerator PlayAnimConsumeCards()
	{
		for (int j = 0; j < lists.Count; j++)
		{
			for (int k = 0; k < lists[j].items.Count; k++)
			{
				TweenPosition twnPos = lists[j].items[k].gameObject.GetOrAddComponent<TweenPosition>();
				twnPos.duration = 0.4f;
				twnPos.from = lists[j].items[k].transform.localPosition;
				twnPos.ResetToBeginning();
				twnPos.enabled = false;
				TweenScale twnScale = lists[j].items[k].gameObject.GetOrAddComponent<TweenScale>();
				twnScale.duration = twnPos.duration;
				twnScale.from = lists[j].items[k].transform.localScale;
				twnScale.to = Vector3.one * 0.3f;
				twnScale.ResetToBeginning();
				twnScale.enabled = false;
			}
		}
		for (int i = 0; i < lists.Count; i++)
		{
			for (int l = 0; l < lists[i].items.Count; l++)
			{
				TweenPosition twnPos2 = lists[i].items[l].gameObject.GetComponent<TweenPosition>();
				// The target card's world position is converted into the item parent's local space
				// so the local-space tween lands on the card.
				twnPos2.to = lists[i].items[l].transform.parent.InverseTransformPoint(targetCard.transform.position);
				twnPos2.enabled = true;
				twnPos2.PlayForward();
				TweenScale twnScale2 = lists[i].items[l].gameObject.GetComponent<TweenScale>();
				twnScale2.PlayForward();
				// Each item is destroyed once its 0.4-second flight ends.
				UnityEngine.Object.Destroy(lists[i].items[l].gameObject, twnPos2.duration);
				yield return new WaitForSeconds(0.05f);
			}
		}
	}

	public void PlaySpawnParticle()
	{
		// Spawns a one-off particle under the target card container on the UI3D layer.
		ParticleSystem particleSystem = targetCardContainer.InstantiatePrefab<ParticleSystem>(particleSpawnMatPrefab);
		particleSystem.gameObject.layer = LayerMask.NameToLayer("UI3D");
		particleSystem.Play();
	}

	private void OnSelectSkillSlot(int index)
	{
		// Bounds are checked against the target card's skill count, not against the number of
		// slots.
		if (index < 0 || index >= targetCard.data["skills"].Count)
		{
			return;
		}
		currentSkillIndex = index;
		string skillId = (string)skillSlots[index].data["skillId"];
		int skillLevel = (int)skillSlots[index].data["level"];
		skillTip.transform.position = skillSlots[index].transform.position;
		float upgradeSkillValue = ConfigManager.GetUpgradeSkillValue(skillId, skillLevel);
		// The description comes from a format template in DescConfig upgradeSkills, filled with
		// the value for this skill level.
		string description = string.Format((string)ConfigManager.DescConfig["upgradeSkills"][skillId], upgradeSkillValue);
		UILabel tipLabel = skillTip.GetComponentInChildren<UILabel>();
		tipLabel.text = description;
		// The tip background is sized to the label width.
		skillTip.GetComponentInChildren<UISprite>().width = tipLabel.width;
	}

	public void renderLists(string targetItemId)
	{
		// Resets readiness and equipped-material tracking before the recipe loop recomputes them.
		this.targetItemId = targetItemId;
		isCraftReady = true;
		isUsing = false;
		usingItem = null;
		JsonData targetCardData = ConfigManager.GetInvCardDataById(targetItemId);
		// onSpinComplete later sets isCraftInv to false and shows the tooltip again.
		targetCardData["isCraftInv"] = true;
		targetCard = TooltipBase.CreateTooltip(invCardPrefab, targetCardData, false, targetCardContainer);
		targetCard.GetComponent<UIPanel>().depth = 110;
		// Prepares a 0.2-second pop from 4× to 1× scale, which onSpinComplete plays.
		twnScaleCard = targetCard.gameObject.GetOrAddComponent<TweenScale>();
		twnScaleCard.duration = 0.2f;
		twnScaleCard.from = Vector3.one * 4f;
		twnScaleCard.to = Vector3.one;
		twnScaleCard.enabled = false;
		// One slot is filled per skill, up to skillSlots.Length, and extra slots are hidden. For
		// example, with 2 skills and 4 slots, slots 0 and 1 show, slots 2 and 3 hide, and slot 0
		// is selected.
		if (targetCardData.ContainsKey("skills") && targetCardData["skills"].Count > 0)
		{
			skillTip.gameObject.SetActive(true);
			for (int i = 0; i < skillSlots.Length; i++)
			{
				if (i >= targetCardData["skills"].Count)
				{
					skillSlots[i].gameObject.SetActive(false);
					continue;
				}
				skillSlots[i].gameObject.SetActive(true);
				JsonData slotData = JsonMapper.ToObject("{}");
				string skillId = targetCardData["skills"].GetKeyByIndex(i);
				slotData["skillId"] = skillId;
				// The level value is used both as the slot's level and as its label.
				slotData["level"] = (int)targetCardData["skills"][skillId];
				slotData["icon"] = "upgade_skill_icon_" + skillId;
				slotData["label"] = (int)targetCardData["skills"][skillId];
				skillSlots[i].data = slotData;
				skillSlots[i].render(slotData);
				if (i == 0)
				{
					OnSelectSkillSlot(i);
				}
			}
			skillGroup.enabled = true;
			skillGroup.repositionNow = true;
		}
		else
		{
			currentSkillIndex = -1;
			skillTip.gameObject.SetActive(false);
			for (int j = 0; j < skillSlots.Length; j++)
			{
				skillSlots[j].gameObject.SetActive(false);
			}
		}
		string targetType = targetCardData["type"].ToString();
		// The equipped index depends on the type: weapon uses 0, offhand 5, tool 8. Any other type
		// logs an error and leaves equippedItemId as it was.
		if (targetType == "weapon")
		{
			equippedItemId = (string)ConfigManager.InventoryPlayerConfig["equipped"][0];
		}
		else if (targetType == "offhand")
		{
			equippedItemId = (string)ConfigManager.InventoryPlayerConfig["equipped"][5];
		}
		else if (targetType == "tool")
		{
			equippedItemId = (string)ConfigManager.InventoryPlayerConfig["equipped"][8];
		}
		else
		{
			Debug.LogError("MISSING EQUIPPED ITEM ID");
		}
		// The previous comparison card is removed before a new one is built.
		if (equippedCard != null)
		{
			UnityEngine.Object.Destroy(equippedCard.gameObject);
		}
		if (!string.IsNullOrEmpty(equippedItemId))
		{
			hasEquippedItem = true;
			equippedCardContainer.SetActive(true);
			JsonData equippedCardData = ConfigManager.GetInvCardDataById(equippedItemId);
			equippedCard = TooltipBase.CreateTooltip(invCardPrefab, equippedCardData, true, equippedCardContainer);
			equippedCard.GetComponent<UIPanel>().depth = 110;
		}
		else
		{
			hasEquippedItem = false;
			equippedCardContainer.SetActive(false);
		}
		// Columns from an earlier render are destroyed and the list is replaced.
		if (lists != null)
		{
			for (int k = 0; k < lists.Count; k++)
			{
				UnityEngine.Object.Destroy(lists[k].gameObject);
			}
		}
		lists = new List<ListCraftMats>();
		// nextBaseOrder accumulates a sort base per material list (count × 10), craftCost holds the coin cost and
		// lastColumn is the zero-based index of the last material column; it stays -1 when the recipe
		// lists only coins.
		int nextBaseOrder = 0;
		int craftCost = 0;
		int lastColumn = -1;
		// The recipe is an ordered map from material id to required count. Its "Nuts" entry is the
		// coin cost and never becomes a column.
		string equipmentType = ConfigManager.GetEquipmentConfig(targetItemId)["type"].ToString();
		for (int l = 0; l < ConfigManager.craftingConfig[equipmentType][targetItemId].Count; l++)
		{
			string matId = ConfigManager.craftingConfig[equipmentType][targetItemId].GetKeyByIndex(l);
			if (matId == "Nuts")
			{
				craftCost = (int)ConfigManager.craftingConfig[equipmentType][targetItemId][matId];
				// This overwrites the value read just above, so the cost shown and spent comes
				// from GetCraftCostById.
				craftCost = ConfigManager.GetCraftCostById(equipmentType, targetItemId);
				continue;
			}
			// The counter is incremented before placement, so the first column sits at x = 0 and
			// the second at x = 242.
			lastColumn++;
			ListCraftMats listCraftMats = listContainer.InstantiatePrefab<ListCraftMats>(listPrefab);
			lists.Add(listCraftMats);
			// Each column's baseOrder is the running total of earlier required counts times 10.
			// For example, if the first material needs 3, the second column gets 30.
			listCraftMats.baseOrder = nextBaseOrder;
			listCraftMats.transform.localPosition = Vector3.right * listWidth * lastColumn;
			JsonData matCardData = ConfigManager.GetInvCardDataById(matId);
			// Misc materials use the materials card prefab. Any other material becomes matItemId
			// and is stat-compared with the target, unless either one is a Spell card.
			if (matCardData["type"].ToString() == "misc")
			{
				listCraftMats.itemPrefab = listItemInvCardMatsPrefab;
			}
			else
			{
				listCraftMats.itemPrefab = listItemInvCardPrefab;
				matItemId = matId;
				JsonData matConfig = ConfigManager.GetItemConfigById(matId);
				JsonData targetConfig = ConfigManager.GetItemConfigById(targetItemId);
				if ((!matConfig.ContainsKey("cardType") || !(matConfig["cardType"].ToString() == "Spell")) && (!targetConfig.ContainsKey("cardType") || !(targetConfig["cardType"].ToString() == "Spell")))
				{
					ShowStatsComparison(matConfig, targetConfig);
				}
			}
			// The list holds one copy of the material's card data per required unit.
			JsonData matCards = JsonMapper.ToObject("[]");
			int requiredCount = ConfigManager.craftingConfig[equipmentType][targetItemId][l].ToInt();
			nextBaseOrder += requiredCount * 10;
			JsonData playerInvItemData = ConfigManager.GetPlayerInvItemData(matId);
			// The owned count is the quantity when present, 1 for an owned item without a
			// quantity, and 0 when the item is absent.
			int ownedCount = 0;
			if (playerInvItemData != null)
			{
				if (playerInvItemData.ContainsKey("quantity"))
				{
					ownedCount = playerInvItemData["quantity"].ToInt();
				}
				else
				{
					ownedCount = 1;
				}
			}
			for (int m = 0; m < requiredCount; m++)
			{
				matCards.Add(matCardData);
			}
			listCraftMats.renderList(matCards);
			// The first required-minus-owned cards are dimmed to mark missing copies. For example,
			// with 5 required and 2 owned, cards 0 to 2 are dimmed. When owned covers required,
			// nothing is dimmed.
			for (int n = 0; n < listCraftMats.items.Count; n++)
			{
				if (n >= requiredCount - ownedCount)
				{
					continue;
				}
				UIWidget[] componentsInChildren = listCraftMats.items[n].gameObject.GetComponentsInChildren<UIWidget>();
				if (componentsInChildren != null)
				{
					for (int widgetIndex = 0; widgetIndex < componentsInChildren.Length; widgetIndex++)
					{
						componentsInChildren[widgetIndex].color = GUIManager.COLOR_TEXT_DIMMED;
					}
				}
			}
			// Materials outside the misc table show available or not-available text. If such a
			// material is equipped, a note is appended and it is remembered for Craft.
			if (!ConfigManager.equipmentsConfig["misc"]["items"].ContainsKey(matId))
			{
				listCraftMats.labelQuantity.text = ((ownedCount >= requiredCount) ? ((string)ConfigManager.DescConfig["crafting"]["itemAvailable"]) : ((string)ConfigManager.DescConfig["crafting"]["itemNotAvailable"]));
				listCraftMats.labelQuantity.color = ((ownedCount >= requiredCount) ? GUIManager.COLOR_TEXT_WARNING : GUIManager.COLOR_TEXT_RED);
				isUsing = ConfigManager.InventoryPlayerConfig["equipped"].ContainsString(matId);
				if (isUsing)
				{
					UILabel labelQuantity = listCraftMats.labelQuantity;
					labelQuantity.text = labelQuantity.text + "\n" + (string)ConfigManager.DescConfig["crafting"]["itemEquipped"];
					usingItem = matId;
				}
			}
			else
			{
				// Misc materials show owned/required instead, for example "2/5" in red.
				listCraftMats.labelQuantity.text = ownedCount + "/" + requiredCount;
				listCraftMats.labelQuantity.color = ((ownedCount >= requiredCount) ? GUIManager.COLOR_TEXT_GREEN : GUIManager.COLOR_TEXT_RED);
			}
			if (ownedCount < requiredCount)
			{
				isCraftReady = false;
			}
		}
		costLabel.text = string.Empty + craftCost;
		// When gold cannot cover the cost, the cost label turns red and crafting is blocked.
		enoughNuts = (int)ConfigManager.InventoryPlayerConfig["gold"] >= craftCost;
		costLabel.color = ((!enoughNuts) ? GUIManager.COLOR_TEXT_RED : GUIManager.COLOR_TEXT_WHITE);
		if (!enoughNuts)
		{
			isCraftReady = false;
		}
		costLabel.gameObject.SetActive(Room.instance != null && Room.instance.roomData.name == "Base");
		// Centers the row of columns: with two columns (lastColumn = 1) the container moves to −242,
		// putting the column centers at −121 and +121.
		listContainer.transform.localPosition = new Vector3(0f - (listWidth * (float)(lastColumn + 1)) / 2f + listWidth / 2f, listContainer.transform.localPosition.y, listContainer.transform.localPosition.z);
		string sourceType = (string)targetCardData["type"];
		// Craft checks the craft button's 0.4 alpha to decide whether to flash cardExistLabel.
		targetCardExist = ConfigManager.IsCraftingCardExist(sourceType, targetItemId);
		cardExistLabel.text = (string)ConfigManager.DescConfig["crafting"]["itemCraftExist"];
		cardExistLabel.color = GUIManager.COLOR_TEXT_GREEN;
		cardExistLabel.gameObject.SetActive(targetCardExist);
		btnCraft.GetComponent<UIWidget>().alpha = ((!targetCardExist && isCraftReady) ? 1f : 0.4f);
		costLabel.alpha = ((!targetCardExist) ? 1f : 0.4f);
		// When the target is new and a consumed material is equipped, the label warns that the
		// equipped item will change. Its tween is stopped and its alpha forced to 1 so the warning
		// stays visible.
		if (!targetCardExist && isUsing)
		{
			cardExistLabel.text = (string)ConfigManager.DescConfig["crafting"]["changeEquipAfterCraft"];
			cardExistLabel.color = GUIManager.COLOR_TEXT_WARNING;
			cardExistLabel.gameObject.SetActive(true);
			cardExistLabel.GetComponent<TweenAlpha>().enabled = false;
			cardExistLabel.alpha = 1f;
		}
	}

	private void ShowStatsComparison(string sourceId, string desId)
	{
		Debug.Log(sourceId + " - " + desId);
		JsonData sourceConfig = ConfigManager.GetItemConfigById(sourceId);
		JsonData desConfig = ConfigManager.GetItemConfigById(desId);
		// For Spell cards, every row is hidden while the group itself stays active.
		if ((sourceConfig.ContainsKey("cardType") && sourceConfig["cardType"].ToString() == "Spell") || (desConfig.ContainsKey("cardType") && desConfig["cardType"].ToString() == "Spell"))
		{
			Transform statsCompareGroup = StatsCompareGroup;
			for (int i = 0; i < statsCompareGroup.childCount; i++)
			{
				statsCompareGroup.GetChild(i).gameObject.SetActive(false);
			}
		}
		else
		{
			ShowStatsComparison(sourceConfig, desConfig);
		}
	}

	private void ShowStatsComparison(JsonData sourceData, JsonData desData)
	{
		Transform compareGroup = StatsCompareGroup;
		compareGroup.gameObject.SetActive(true);
		// The group is hidden when each of the three stats is missing on at least one side.
		string[] statKeys = new string[3] { "critD", "critC", "knockB" };
		int missingCount = 0;
		foreach (string key in statKeys)
		{
			if (!sourceData.ContainsKey(key) || !desData.ContainsKey(key))
			{
				missingCount++;
			}
		}
		if (missingCount == statKeys.Length)
		{
			compareGroup.gameObject.SetActive(false);
			return;
		}
		for (int j = 0; j < statKeys.Length; j++)
		{
			string statKey = statKeys[j];
			// A missing stat counts as 0, and the delta is target minus source. For example,
			// source critC 5 and target critC 8 give +3.
			int sourceValue = (sourceData.ContainsKey(statKey) ? ((int)sourceData[statKey]) : 0);
			int desValue = (desData.ContainsKey(statKey) ? ((int)desData[statKey]) : 0);
			int delta = desValue - sourceValue;
			JsonData rowData = new JsonData();
			rowData["statId"] = (string)ConfigManager.DescConfig["stats"][statKey];
			rowData["delta"] = delta;
			// Existing child rows are reused by index; a new row is created only when fewer than
			// three exist.
			if (j < StatsCompareGroup.childCount)
			{
				StatsCompareGroup.GetChild(j).GetComponent<CraftStatCompareItem>().data = rowData;
				StatsCompareGroup.GetChild(j).GetComponent<CraftStatCompareItem>().RenderData();
			}
			else
			{
				InitStatCompareItem(rowData);
			}
		}
		// Children beyond the three stat rows are deactivated.
		for (int k = statKeys.Length; k < StatsCompareGroup.childCount; k++)
		{
			StatsCompareGroup.GetChild(k).gameObject.SetActive(false);
		}
		compareGroup.GetComponent<UIGrid>().repositionNow = true;
	}

	private GameObject InitStatCompareItem(JsonData iData)
	{
		GameObject statItem = UnityEngine.Object.Instantiate(StatCompareItemPref);
		// Setting transform.parent keeps the world transform, so local scale is reset to one.
		statItem.transform.parent = StatsCompareGroup;
		statItem.transform.localScale = Vector3.one;
		statItem.GetComponent<CraftStatCompareItem>().data = iData;
		statItem.GetComponent<CraftStatCompareItem>().RenderData();
		return statItem;
	}

	public override bool OnKeyPressed()
	{
		// Returning true while the animation runs swallows every key.
		if (isPlayingAnimCraft)
		{
			return true;
		}
		// Attack crafts at most once per render, and only in the Base room.
		if (KeyManager.GetButtonDown("Attack") && !isCrafted && Room.instance != null && Room.instance.roomData.name == "Base")
		{
			Craft(targetItemId);
			return true;
		}
		return base.OnKeyPressed();
	}

	public bool ValidateMaterials()
	{
		// Returns the flag computed by renderLists; the inventory is not checked again.
		return isCraftReady;
	}

	/// <summary>
	/// Walks the same recipe as renderLists. It deducts the coin cost through SetUseGold and
	/// removes each material's required count from the inventory.
	/// </summary>
	public void ConsumeMats()
	{
		string equipmentType = ConfigManager.GetEquipmentConfig(targetItemId)["type"].ToString();
		for (int i = 0; i < ConfigManager.craftingConfig[equipmentType][targetItemId].Count; i++)
		{
			string matId = ConfigManager.craftingConfig[equipmentType][targetItemId].GetKeyByIndex(i);
			if (matId == "Nuts")
			{
				int craftCostById = ConfigManager.GetCraftCostById(equipmentType, targetItemId);
				GameManager.instance.SetUseGold(-craftCostById);
			}
			else
			{
				string itemType = ConfigManager.GetItemType(matId);
				ConfigManager.removeFromInventory(ConfigManager.InventoryPlayerConfig["inventory"], matId, itemType, ConfigManager.craftingConfig[equipmentType][targetItemId][i].ToInt());
			}
		}
	}

	public void ShowMessage(string message)
	{
		labelMessage.text = message;
		// Fades the message in over 0.2 seconds. The completion handler then schedules the
		// fade-out.
		twnAlpha_labelMessage.from = 0f;
		twnAlpha_labelMessage.to = 1f;
		twnAlpha_labelMessage.delay = 0f;
		twnAlpha_labelMessage.duration = 0.2f;
		twnAlpha_labelMessage.ResetToBeginning();
		twnAlpha_labelMessage.PlayForward();
		twnScaleMessage.ResetToBeginning();
		twnScaleMessage.PlayForward();
	}

	private void onComplete_twnAlpha_labelMessage()
	{
		// Full alpha means the fade-in just ended, so a 0.5-second fade-out follows after a
		// 3-second delay. Otherwise the fade-out ended, and after a craft the screen returns to
		// CraftInv.
		if (labelMessage.alpha == 1f)
		{
			twnAlpha_labelMessage.from = 1f;
			twnAlpha_labelMessage.to = 0f;
			twnAlpha_labelMessage.delay = 3f;
			twnAlpha_labelMessage.duration = 0.5f;
			twnAlpha_labelMessage.ResetToBeginning();
			twnAlpha_labelMessage.PlayForward();
		}
		else if (isCrafted)
		{
			GUIManager.instance.showScreen(SCREEN.CraftInv);
			if (ScreenCraftInv.instance != null)
			{
				ScreenCraftInv.instance.UpdateDisplayData();
			}
		}
	}

	private void Craft(string itemId)
	{
		// A dimmed button flashes cardExistLabel whatever the reason for the dimming.
		if (btnCraft.GetComponent<UIWidget>().alpha < 1f)
		{
			TweenAlpha existTween = cardExistLabel.GetComponent<TweenAlpha>();
			existTween.ResetToBeginning();
			existTween.PlayForward();
		}
		if (targetCardExist)
		{
			return;
		}
		if (cardExistLabel.gameObject.activeSelf)
		{
			cardExistLabel.gameObject.SetActive(false);
		}
		// When crafting is refused, the cost label flashes if gold is short; otherwise a
		// not-enough-material message appears.
		if (!ValidateMaterials())
		{
			if (!enoughNuts)
			{
				TweenAlpha costTween = costLabel.GetComponent<TweenAlpha>();
				costTween.ResetToBeginning();
				costTween.PlayForward();
			}
			else
			{
				ShowMessage(ConfigManager.DescConfig["crafting"]["notEnoughMaterial"].ToString());
			}
			return;
		}
		// Materials are spent before the result is added. Achievements update only when they
		// appear in currentAchievements.
		ConsumeMats();
		if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("CraftThe1stThingEver"))
		{
			AchievementManager.instance.UpdateAchievement("CraftThe1stThingEver");
		}
		if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("Craft1000Times"))
		{
			AchievementManager.instance.UpdateAchievement("Craft1000Times");
		}
		if (ConfigManager.InventoryPlayerConfig.ContainsKey("ProgressStats"))
		{
			// Increments the Craft progress counter when ProgressStats exists.
			ConfigManager.InventoryPlayerConfig["ProgressStats"]["Craft"] = 1 + (int)ConfigManager.InventoryPlayerConfig["ProgressStats"]["Craft"];
		}
		Debug.Log("CRAFT!! " + itemId);
		GameManager.instance.StartDelay(1f, delegate
		{
			SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/craft");
		});
		JsonData equipmentConfig = ConfigManager.GetEquipmentConfig(itemId);
		string itemType = equipmentConfig["type"].ToString();
		// The first equipped slot holding the consumed material now points to the crafted item.
		if (isUsing)
		{
			JsonData equipped = ConfigManager.InventoryPlayerConfig["equipped"];
			for (int i = 0; i < equipped.Count; i++)
			{
				if ((string)equipped[i] == usingItem)
				{
					equipped[i] = itemId;
					break;
				}
			}
		}
		QuestManager.instance.UpdateSideQuests("Craft" + itemId, itemType, 1f, string.Empty);
		ConfigManager.addToInventory(ConfigManager.InventoryPlayerConfig["inventory"], itemId, itemType);
		// newItems gets each id at most once.
		if (!ConfigManager.instance.newItems.Contains(itemId))
		{
			ConfigManager.instance.newItems.Add(itemId);
		}
		if (ConfigManager.instance.OnPlayerEquipChange != null)
		{
			ConfigManager.instance.OnPlayerEquipChange();
		}
		// The consume animation runs alongside the spin. The button is hidden so it cannot be
		// pressed again.
		StartCoroutine(PlayAnimConsumeCards());
		PlayAnimCraft();
		isCrafted = true;
		btnCraft.gameObject.SetActive(false);
	}

	public void PlayAnimCraft()
	{
		isPlayingAnimCraft = true;
		// Spins the target card 4 rounds around Y; onSpinComplete_guiSpin runs when the spin ends.
		GUISpin spin = targetCard.gameObject.GetOrAddComponent<GUISpin>();
		spin.rounds = 4f;
		spin.spinDirection = new Vector3(0f, 1f, 0f);
		spin.onSpinComplete = onSpinComplete_guiSpin;
		spin.StartSpinning();
		twnPosCraft.ResetToBeginning();
		twnPosCraft.PlayForward();
		for (int i = 0; i < lists.Count; i++)
		{
			// Hides quantity and cost labels while the cards fly away.
			lists[i].labelQuantity.gameObject.SetActive(false);
		}
		costLabel.gameObject.SetActive(false);
	}

	private void onSpinComplete_guiSpin()
	{
		// Clears the rotation left by the spin, then announces the item name in the highlight
		// color.
		targetCard.transform.localRotation = Quaternion.Euler(Vector3.zero);
		JsonData equipmentConfig = ConfigManager.GetEquipmentConfig(targetItemId);
		ShowMessage((string)ConfigManager.DescConfig["crafting"]["craftComplete"] + "[" + GUIManager.HEX_TEXT_HIGHLIGHT + "]" + ConfigManager.GetDisplayItemName(targetItemId) + "[-].");
		twnScaleCard.ResetToBeginning();
		twnScaleCard.PlayForward();
		targetCard.data["isCraftInv"] = false;
		targetCard.ShowTooltip(targetCard.data);
		// Input unlocks 2 real seconds after the spin, which ends the state that _onEscapePressed
		// and OnKeyPressed guard.
		GameManager.instance.StartDelayRealtime(2f, delegate
		{
			isPlayingAnimCraft = false;
		});
		particleCraftSuccess.gameObject.SetActive(true);
		// Calling Stop before Play restarts the effect from its beginning.
		particleCraftSuccess.Stop();
		particleCraftSuccess.Play();
		twnAlphaBG0.delay = 0f;
		twnAlphaBG0.ResetToBeginning();
		twnAlphaBG0.PlayForward();
	}

	private void onComplete_twnAlphaBG0()
	{
		// Once the background has fully faded in, it fades back out after 3 seconds. The end of
		// that reverse fade does nothing.
		if (!(textureBG0.alpha < 1f))
		{
			twnAlphaBG0.delay = 3f;
			twnAlphaBG0.PlayReverse();
		}
	}
}
