/*
 * Tracks achievement progress in ConfigManager's JSON data and mirrors it to Steam stats and
 * achievements. Awake seeds or resets an entry for each configured achievement. Start registers
 * the Steam callbacks, and Update asks Steam for the current stats until the request succeeds.
 * Once a successful stats callback arrives, achievements unlocked on Steam move to the completed
 * list and Steam stat values replace local progress. UpdateAchievement raises progress, writes a
 * stat whose name ends in an underscore for counted achievements, and completes the achievement at
 * its target; these writes set a flag that Update clears only after StoreStats succeeds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.SocialPlatforms.Impl;
using System.Collections.Generic;
using LitJson;
using Steamworks;

public class AchievementManager : MonoBehaviour {	
    public static AchievementManager instance;
    private CGameID m_GameID;
    private bool m_bRequestedStats;
    /// <summary>
    /// Set only by a successful stats callback for this game; until then Update stores nothing.
    /// </summary>
    private bool m_bStatsValid;
    protected Callback< UserStatsReceived_t > m_UserStatsReceived;
    protected Callback< UserStatsStored_t > m_UserStatsStored;
    protected Callback< UserAchievementStored_t > m_UserAchievementStored;

	private JsonData currentsAchievements;
    /// <summary>
    /// Set by stat and achievement writes; Update calls StoreStats every frame while it stays set.
    /// </summary>
    private bool m_bStoreStats;

    private ISocialPlatform socialPlatform;
	
	void Start(){
        instance = this;
        // Without Steam no callbacks are registered and m_GameID is left unset, though instance is
        // still assigned.
        if (!SteamManager.Initialized)
            return;

        m_GameID = new CGameID(SteamUtils.GetAppID());        
        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
        Debug.Log("steam game id " +  m_GameID);        
	}
	
	void Awake(){
		// Awake runs before Start, so the local entries exist before any Steam stats can arrive.
		CheckCurrentAchievements();
	}	
	
	private void Update(){
        if (!SteamManager.Initialized)
        	return;

        if (!m_bRequestedStats)
        {
            if (!SteamManager.Initialized)
            {
                m_bRequestedStats = true;                
                return;
            }

            // A failed request leaves m_bRequestedStats false, so the request is retried next
            // frame.
            bool bSuccess = SteamUserStats.RequestCurrentStats();            
            m_bRequestedStats = bSuccess;
        }

        if (!m_bStatsValid)
            return;
        
        if (m_bStoreStats)
        {
            bool bSuccess = SteamUserStats.StoreStats();
            // On failure the flag stays set and the store is retried next frame.
            m_bStoreStats = !bSuccess;
            int watchTVTimes = 0;
            bool mInit = SteamUserStats.GetStat("SwitchTheLightOn100Times_", out watchTVTimes);
        }
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized)
            return;        

        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                m_bStatsValid = true;                
                // Walks every configured achievement. One already unlocked on Steam moves from
                // current to completed. A locked one has its Steam stat, named with a trailing
                // underscore, copied into local progress.
                foreach (string ach in ConfigManager.achievementsConfig.Keys)
                {
                    bool isAchieved = false;
                    bool bSuccess = SteamUserStats.GetAchievement(ach, out isAchieved);                                        
                    if(bSuccess)
                    {                        
                        if(!isAchieved)
                        {
                            int stat = 0;
                            // GetStat returns false for an achievement that has no such stat, and
                            // that achievement keeps its local quantity.
                            bool b = SteamUserStats.GetStat(ach + "_", out stat);
                           if(b)
                                StartCoroutine(UpdateGameStats(ach, stat));                                                      
                        }
                        else
                        {
                            ConfigManager.achievementsData["completedAchievements"].Add(ach);
                            ConfigManager.achievementsData["currentAchievements"].Remove(ach);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach + "\nIs it registered in the Steam Partner site?");
                    }
                }
            }
            else
            {
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    /// <summary>
    /// Returns false when the config has an inOnePlayThrough key, whatever its value, and when the
    /// target quantity is 1. Only multi-step counts get a Steam stat.
    /// </summary>
    private bool IsAchievementHasStat(string ach)
    {        
        JsonData achInfo = ConfigManager.achievementsConfig[ach];
        if (achInfo.ContainsKey("inOnePlayThrough"))
            return false;

        if((int)achInfo["quantity"] == 1)
            return false;

        return true;
    }

    private IEnumerator UpdateGameStats(string ach, int stat)
    {
        // The local quantity is written at the end of the frame, not inside the Steam callback.
        yield return new WaitForEndOfFrame();
        ConfigManager.achievementsData["currentAchievements"][ach]["quantity"] = stat;
    }

    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
            }
            else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                Debug.Log("StoreStats - some failed to validate");
                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
				UserStatsReceived_t success = new UserStatsReceived_t();
                // The synthetic result carries this game's ID, so it passes the ID check and
                // reruns the full reload.
                success.m_eResult = EResult.k_EResultOK;
                success.m_nGameID = (ulong)m_GameID;
                OnUserStatsReceived(success);
                
                //Fake up a callback here so that we re-load the values.
            }
            else
            {
                Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            // Steam reports zero max progress for a full unlock and nonzero values for progress
            // notifications.
            if (0 == pCallback.m_nMaxProgress)
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

	/// <summary>
	/// For every configured achievement, creates a missing entry with quantity 0 and status true.
	/// An existing entry is reset the same way only when its config sets inOnePlayThrough to true;
	/// otherwise its progress is kept.
	/// </summary>
	public void CheckCurrentAchievements(){
		foreach(string achKey in ConfigManager.achievementsConfig.Keys){			
			if(ConfigManager.achievementsData["currentAchievements"].ContainsKey(achKey)){
				if(ConfigManager.achievementsConfig[achKey].ContainsKey("inOnePlayThrough") && ConfigManager.achievementsConfig[achKey]["inOnePlayThrough"].ToBool()){
					ConfigManager.achievementsData["currentAchievements"][achKey]["quantity"] = 0;
					ConfigManager.achievementsData["currentAchievements"][achKey]["status"] = true;
				}					
			}else{			
				JsonData _achievementData = new JsonData();
				_achievementData["quantity"] = 0;
				_achievementData["status"] = true;
				ConfigManager.achievementsData["currentAchievements"][achKey] = _achievementData;
			}			
		}
	}

	/// <summary>
	/// Does nothing while the entry's status is false. A positive crQuantity raises progress to the
	/// larger of itself and the current value and ignores quantity; otherwise quantity is added.
	/// Example: target 10, current 8, quantity 5 gives 13, which is clamped to 10 and completes the
	/// achievement; crQuantity 3 with current 8 leaves 8.
	/// </summary>
	public void UpdateAchievement(string achievementKey, int quantity = 1, int crQuantity = 0){		
		if (ConfigManager.achievementsData["currentAchievements"][achievementKey]["status"].ToBool()) {			
			int achievementQuantity = (int)ConfigManager.achievementsConfig[achievementKey]["quantity"];
			int currentQuantity = ConfigManager.achievementsData["currentAchievements"][achievementKey]["quantity"].ToInt();			
			
			if(crQuantity > 0){
				if(currentQuantity < crQuantity){
					currentQuantity = crQuantity;
				}
			}else{
				currentQuantity += quantity;
			}

			if (currentQuantity > achievementQuantity){
				currentQuantity = achievementQuantity;
			}
						
			ConfigManager.achievementsData["currentAchievements"][achievementKey]["quantity"] = currentQuantity;			           
            
            // Only counted achievements get a Steam stat; the store itself happens in Update.
            if (IsAchievementHasStat(achievementKey) && SteamManager.Initialized)
            {
                SteamUserStats.SetStat(achievementKey + "_", currentQuantity);
                m_bStoreStats = true;
            }

            // Equality is enough because progress was clamped to the target above.
            if (currentQuantity == achievementQuantity)
            {
				CompleteAchievement(achievementKey);
			}	
		}
	}


	public void SetAchievementStatus(string achievementKey, bool status){
		// False makes UpdateAchievement ignore further progress for this key.
		ConfigManager.achievementsData["currentAchievements"][achievementKey]["status"] = status;
	}

	public void ResetAchievement(string achievementKey){
		// Clears and saves local progress only; Steam stats stay unchanged.
		ConfigManager.achievementsData["currentAchievements"][achievementKey]["quantity"] = 0;
		ConfigManager.SaveAchievementsData();
	}

	public void ResetAllAchievements(){
		// The true argument also clears Steam achievements; setting the flag makes Update store
		// the reset.
		SteamUserStats.ResetAllStats(true);
		m_bStoreStats = true;
	}

	private void CompleteAchievement(string achievementKey){
		// The entry moves from current to completed; the IDictionary cast lets the JSON object
		// remove a key.
		ConfigManager.achievementsData["completedAchievements"].Add(achievementKey);
		((IDictionary)ConfigManager.achievementsData["currentAchievements"]).Remove(achievementKey);           	    
      
        if (SteamManager.Initialized)
        {            
            // The unlock is stored on Steam by the StoreStats call in Update.
            SteamUserStats.SetAchievement(achievementKey);
            m_bStoreStats = true;
        }
    }

    public void ReportAchievementGameCenter()
    {
    }
}			
