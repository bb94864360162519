/*
 * Loads the sprite atlases a room needs before it is entered. Load stores the room name and
 * additively loads the PreloadAsset scene, and Start reads that stored name. Static flags allow
 * only one preload at a time and skip rooms already handled.
 */
using UnityEngine;
using System.Collections.Generic;

public class PreloadSprites : MonoBehaviour
{

    public static string nextRoomName;

    public static bool loading = false;
    public static List<string> loadedRooms = new List<string>();
    void Start()
    {
        // A room name missing from the config loads no atlases but is still marked as loaded
        // below.
        if (ConfigManager.RoomGenConfig["rooms"].ContainsKey(nextRoomName))
        {
            string[] themes = ConfigManager.RoomGenConfig["rooms"][nextRoomName]["themes"].ToArrayString();

            foreach (string s in themes)
            {
                if (!ConfigManager.IsLoadedVisualAtlas(s))
                {
                    ConfigManager.LoadBlockVisualSprites(s);
                }
            }
            if (!ConfigManager.IsLoadedVisualAtlas(nextRoomName))
                ConfigManager.LoadBlockVisualSprites(nextRoomName);
        }
        loadedRooms.Add(nextRoomName);
        loading = false;
        Destroy(this.gameObject);
    }

    static public void Load(string roomName)
    {
        // Requests made while a preload is pending are dropped, not queued, so the caller must
        // call again later.
        if (loading == true)
            return;
        if (loadedRooms.Contains(roomName))
            return;

        nextRoomName = roomName;

        loading = true;
        Application.LoadLevelAdditiveAsync("PreloadAsset");
    }

    void Update()
    {
    }
}
