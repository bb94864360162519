/*
 * A stabilizer whose completed hold lights the current room and reveals nearby rooms. RevealRooms
 * walks door links outward from the current room and collects up to ROOM_NUMBER rooms. These are
 * added to the lighted rooms, the map is shown, and each room is revealed on it a quarter second
 * after the previous one. Each frame it also asks Buck to point at it when the player is near.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PowerStabilizer : InteractObject
{
    /// <summary>
    /// Cap on rooms revealed per activation, not counting the current room.
    /// </summary>
    public int ROOM_NUMBER = 10;

    void Start()
    {
        transform.parent = Room.instance.activitiesGroup;
        GameManager.instance.CreateIconInMap(Room.instance.roomData, "Icon_PowerStabilizer", transform.position);
        base.Start();
        displayName = ConfigManager.GetGUIString("PowerStabilizer");
        interactTime = ConfigManager.activitiesConfig["PowerStabilizer"]["interactTime"].ToFloat();
    }

    void Update()
    {
        UpdateGuide();
        base.Update();
    }

    public override void OnInteractedObjerct(bool interact)
    {

        base.OnInteractedObjerct(interact);

        SoundManager.Play3dSound(gameObject, "Sounds/SFX/power");


        // Updated only when this achievement is in the current achievement list.
        if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("TurnOnThePowerStabilizerForThe1stTime"))
        {
            AchievementManager.instance.UpdateAchievement("TurnOnThePowerStabilizerForThe1stTime", 1);
        }

        Room.instance.SetAllLightsStatus(true);
        Debug.Log("Interacted " + this.name);
        List<RoomData> listRoom = RevealRooms();

        for (int i = 0; i < listRoom.Count; ++i)
        {
            GameManager.instance.LightedRooms.Add(listRoom[i]);
        }
        GameManager.instance.ShowMap();

        for (int i = 0; i < listRoom.Count; ++i)
        {
            // Copies the loop index so each delayed callback keeps its own room; four rooms reveal
            // at 0, 0.25, 0.5 and 0.75 seconds.
            var k = i;
            GameManager.instance.StartDelayRealtime(i * 0.25f, () =>
            {
                Map.instance.revealRoom(listRoom[k]);
            }
          );
        }

        QuestManager.instance.UpdateSideQuests(this.name, "activity", 1);

    }

    List<RoomData> RevealRooms()
    {

        // The list doubles as a breadth-first queue: j points at the next room whose doors get
        // scanned, so nearer rooms come first.
        List<RoomData> reveNeighbors = new List<RoomData>();
        RoomData cur = Room.instance.roomData;
        QuestManager.instance.UpdateSideQuests("Scout" + Room.instance.roomData.name, "scout", 1);
        int j = reveNeighbors.Count;
        int count = 0;
        while (count < ROOM_NUMBER)
        {
            for (int i = 0; i < cur.doors.Count; ++i)
            {

                // Takes whichever end of the door is not the room being scanned.
                var neighbor = cur.doors[i].from == cur ? cur.doors[i].to : cur.doors[i].from;
                // Skips rooms already found, the starting room and the room named "Base"; the cap
                // is checked per door, so the list never exceeds ROOM_NUMBER.
                if (!reveNeighbors.Contains(neighbor) && neighbor != Room.instance.roomData && neighbor.name != "Base" && count < ROOM_NUMBER)
                {
                    reveNeighbors.Add(neighbor);
                    count++;
                    if (neighbor != null && neighbor.name != null && neighbor.name.Length > 0)
                        QuestManager.instance.UpdateSideQuests("Scout" + neighbor.name, "scout", 1);
                }
            }

            // Moves on to the next found room; stops early if fewer than ROOM_NUMBER
            // rooms can be reached.
            if (j >= reveNeighbors.Count)
                break;
            cur = reveNeighbors[j];
            j++;
        }
        return reveNeighbors;
    }

    void UpdateGuide()
    {
        // Within 7 units of the label anchor, Buck is asked to guide toward this object.
        if (Vector3.Distance(openLabelPos.position, Character.instance.transform.position) < 7 &&
            Buck.instance != null)
        {
            Buck.instance.ObjectGuide("PowerStabilizer", this.gameObject);
        }
    }
}
