// Stands in for Steamworks.NET: no Steam client runs here, so SteamAPI.Init fails and every call answers as a Steam that is not running.
namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool Init() { return false; }
		public static void RunCallbacks() { }
		public static void Shutdown() { }
	}

	public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8 }

	public struct AppId_t { }

	// With no Steam running the app id, and so the game id, is 0.
	public struct CGameID
	{
		public CGameID(AppId_t appId) { }
		public static explicit operator ulong(CGameID gameId) { return 0; }
	}

	public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserAchievementStored_t { public ulong m_nGameID; public string m_rgchAchievementName; public uint m_nCurProgress, m_nMaxProgress; }

	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		// No Steam client sends callbacks, so the handler is never called.
		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(); }
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID() { return new AppId_t(); }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { return string.Empty; }
	}

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats() { return false; }
		public static bool StoreStats() { return false; }
		public static bool GetStat(string name, out int data) { data = 0; return false; }
		public static bool SetStat(string name, int data) { return false; }
		public static bool GetAchievement(string name, out bool achieved) { achieved = false; return false; }
		public static bool SetAchievement(string name) { return false; }
		public static bool ResetAllStats(bool achievementsToo) { return false; }
	}

	public static class SteamRemoteStorage
	{
		public static int GetFileCount() { return 0; }
		public static string GetFileNameAndSize(int file, out int fileSize) { fileSize = 0; return string.Empty; }
		public static bool FileExists(string file) { return false; }
		public static int GetFileSize(string file) { return 0; }
		public static long GetFileTimestamp(string file) { return 0; }
		public static bool FileWrite(string file, byte[] data, int cubData) { return false; }
		public static int FileRead(string file, byte[] data, int cubDataToRead) { return 0; }
		public static bool FileDelete(string file) { return false; }
	}
}
