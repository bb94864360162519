/*
 * Parent of every RatHole object; listRatHole holds only holes that have turned light, in the
 * order they did, and those indexes are what MoveToRatHole takes. UpdateRatHole shows the current
 * room's holes and hides the rest, ClearRatHoleList destroys them all, and MoveToRatHole carries
 * the character to a chosen hole's room.
 */
using UnityEngine;
using System.Collections.Generic;
public class RatHoleGroup : MonoBehaviour
{
    public Vector3 destination;
    public bool usingRatHole;

    public List<RatHole> listRatHole = new List<RatHole>();

    void Start()
    {

    }

    void Update()
    {


    }
    public void UpdateRatHole() //update trang thai cac rat hole khi han chay qua cac phong
    {
        if (transform.childCount == 0)
            return;
        for (int i = 0; i < transform.childCount; ++i)
        {
            // Holes in the current room are switched off and on again, which runs OnDisable and
            // drops any prompt; the rest are hidden and their label tween shrunk.
            if (Room.instance.roomData == transform.GetChild(i).GetComponent<RatHole>().roomData)
            {
                transform.GetChild(i).gameObject.SetActive(false);
                transform.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                transform.GetChild(i).gameObject.SetActive(false);
                if (transform.GetChild(i).GetComponent<RatHole>().tw != null)
                {
                    transform.GetChild(i).GetComponent<RatHole>().tw.PlayReverse();
                }
            }
        }
    }
    //method to move to destination when after tourching the rathole
    public void MoveToRatHole(int index)
    {
        SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/rathole_active", false, true, 1f, false, true, -1f);
        // The controller stays locked through the pixel-swap effect; the lock is removed in its
        // callback before the new room loads.
        CharController.instance.IncreaseLockControllerCount();
        CameraController.instance.PlayPixelSwapFX(1, () =>
        {
            CharController.instance.DecreaseLockControllerCount();
            usingRatHole = true;
            CharController.instance.ClearInput();
            Debug.Log(index);
            // index is a listRatHole slot, as stored in each hole's rhIndex.
            var rh = listRatHole[index];
            var roomData = rh.roomData;
            Map.instance.SetStartRoom(roomData);
            // The character appears at the chosen hole's position in that room.
            Map.instance.spawnPosition = rh.transform.position;
            Map.instance.LoadNextRoom();

            if (ConfigManager.achievementsData["currentAchievements"].ContainsKey("UseARatHoleForThe1stTime"))
            {
                AchievementManager.instance.UpdateAchievement("UseARatHoleForThe1stTime", 1);
            }
        }
        );
    }

    public void ClearRatHoleList()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            // Unity's Destroy takes effect at the end of the frame, so childCount stays the same
            // while this loop runs.
            Destroy(transform.GetChild(i).gameObject);
        }
        listRatHole.Clear();
    }



}
