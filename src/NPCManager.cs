/*
 * Singleton, set in Start, that routes interaction with an NPC. QuestManager gets the first chance
 * to handle it. Failing that, an NPC holding a completed side quest shows that quest's reward, and
 * any other NPC opens the talk board at story index 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCManager : MonoBehaviour {
	
	public static NPCManager instance;
	
	public NPCBoard npcTalkBoard;
	
	public GameObject rewardBoardPref;
	public GameObject iconStatusPref;
	// Use this for initialization
	void Start () {
		instance = this;
	}
	static Dictionary<string, int> qu;
	
	NPCBase npcBase;
	
	public void Interact(GameObject target)
	{
		CharController.instance.ClearInput();
        if (QuestManager.instance.OnInteractNPC(target))
        {
            return;
		}
		// target.name must match a child of npcGroup that holds an NPCBase.
		npcBase = GameManager.instance.npcGroup.FindChild(target.name).GetComponent<NPCBase>();

		if(npcBase.isHaveCompletedQuest)
		{
			QuestRewardGroup.Show(ConfigManager.sideQuestsConfig[npcBase.GetCompletedSideQuest()]["Reward"], true, receiveRewards);
		} else 
		{
			npcTalkBoard.SetInteractNPC(target.name);
			npcTalkBoard.SetStoryIndex(0);
			npcTalkBoard.showMenu(true);
		}

		switch(target.name)
		{
		case "Monger":
			break;
		case "Pike":
			break;
		case "Kunochi":
			break;
		}
	}

	/// <summary>
	/// Reward callback; relies on npcBase kept from the last Interact.
	/// </summary>
	void receiveRewards()
	{
		if(!string.IsNullOrEmpty(npcBase.GetCompletedSideQuest()))
		{
			QuestManager.instance.FinishedSideQuest(npcBase.GetCompletedSideQuest());
		}
	}

	
	// Update is called once per frame
	void Update () {
		
	}
}
