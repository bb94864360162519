/*
 * Records a door between two rooms, with its grid position and size. Opening it updates Map's
 * locked-door count, the open-all-doors achievement and the Door progress stat.
 */
using UnityEngine;

public class DoorData {
	public DoorEnum type;
	public RoomData to;
	public RoomData from;
	public int posX;
	public int posY;
	public int width = 1;
	public int height = 1;

	private bool _isOpen;
	public bool isOpen{
		get{
			return _isOpen;
		}set{
			// Only a change of value acts. Closing just stores false, and each reopening
			// decrements the count again.
			if(_isOpen!=value){
				_isOpen = value;
				if(_isOpen){
					Map.instance.lockedDoorCount--;
					// Counting starts once more than ten locked doors remain after an opening.
					if(Map.instance.lockedDoorCount > 10){
						Map.instance.isStartDoorCount = true;
					}
					if(Map.instance.isStartDoorCount){
                        if (ExtensionMethods.ContainsKey(ConfigManager.achievementsData["currentAchievements"], "OpenAllDoorsInOnePlayThrough") && Map.instance.lockedDoorCount == 0 && AchievementManager.instance != null)
                        {
                            AchievementManager.instance.UpdateAchievement("OpenAllDoorsInOnePlayThrough");
                        }

						if(ConfigManager.InventoryPlayerConfig.ContainsKey("ProgressStats") && ConfigManager.InventoryPlayerConfig != null){
							ConfigManager.InventoryPlayerConfig["ProgressStats"]["Door"] = 1 + (int)ConfigManager.InventoryPlayerConfig["ProgressStats"]["Door"];
						}
					}
				}
			}
		}
	}

}
