// Stand-in for Steamworks.NET and its SteamManager: Steam is not running, so the user's stats and achievements live in memory; requests and stores answer through the callbacks, dispatched once a frame by SteamManager.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2
    }

    public enum EActivateGameOverlayToWebPageMode
    {
        k_EActivateGameOverlayToWebPageMode_Default,
        k_EActivateGameOverlayToWebPageMode_Modal
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value) => m_AppId = value;
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) => m_SteamID = id;
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public sealed class Callback<T>
    {
        private static readonly List<Callback<T>> Registered = new List<Callback<T>>();
        private readonly DispatchDelegate _func;

        static Callback() => Engine.Resetting += Registered.Clear;

        public delegate void DispatchDelegate(T param);

        private Callback(DispatchDelegate func) => _func = func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            Registered.Add(callback);
            return callback;
        }

        internal static void Post(T param) => SteamManager.Post(() =>
        {
            foreach (var callback in Registered.ToArray()) callback._func(param);
        });
    }

    public static class SteamUtils
    {
        private static readonly string AppIdFile = Path.Combine(AppContext.BaseDirectory, "steam_appid.txt");

        public static AppId_t GetAppID() =>
            new AppId_t(uint.TryParse(File.Exists(AppIdFile) ? File.ReadAllText(AppIdFile).Trim() : "", out var id) ? id : 0);
    }

    public static class SteamUser
    {
        /// <summary>
        /// Always gives ID 0 in this stub, where Steamworks gives the signed-in user's Steam ID.
        /// </summary>
        public static CSteamID GetSteamID() => new CSteamID(0);
    }

    public static class SteamFriends
    {
        /// <summary>
        /// Gives the operating system's user name, where Steamworks gives the user's Steam persona
        /// name.
        /// </summary>
        public static string GetPersonaName() => Environment.UserName;

        /// <summary>
        /// The URL and mode are ignored and no page opens; only an activation callback is posted,
        /// never the one Steam sends when the overlay closes.
        /// </summary>
        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default)
        {
            Callback<GameOverlayActivated_t>.Post(new GameOverlayActivated_t { m_bActive = 1 });
        }
    }

    public static class SteamUserStats
    {
        private static readonly HashSet<string> Achievements = new HashSet<string>();
        private static readonly Dictionary<string, int> Stats = new Dictionary<string, int>();

        static SteamUserStats() => Engine.Resetting += () => ResetAllStats(true);

        public static bool RequestCurrentStats()
        {
            RequestUserStats(SteamUser.GetSteamID());
            return true;
        }

        public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser)
        {
            Callback<UserStatsReceived_t>.Post(new UserStatsReceived_t { m_nGameID = SteamUtils.GetAppID().m_AppId, m_eResult = EResult.k_EResultOK, m_steamIDUser = steamIDUser });
            return new SteamAPICall_t();
        }

        /// <summary>
        /// Returns true for any name, unlike Steamworks, which returns false for a name not defined
        /// for the app.
        /// </summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = Achievements.Contains(pchName);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            Achievements.Add(pchName);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            Stats[pchName] = nData;
            return true;
        }

        /// <summary>
        /// Nothing is uploaded, and the callback always reports k_EResultOK.
        /// </summary>
        public static bool StoreStats()
        {
            Callback<UserStatsStored_t>.Post(new UserStatsStored_t { m_nGameID = SteamUtils.GetAppID().m_AppId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            Stats.Clear();
            if (bAchievementsToo) Achievements.Clear();
            return true;
        }
    }
}

public class SteamManager : MonoBehaviour
{
    private static SteamManager _instance;
    private static readonly Queue<Action> Pending = new Queue<Action>();
    [NonSerialized] private bool _initialized;

    static SteamManager() => Engine.Resetting += Pending.Clear;

    private static SteamManager Instance =>
        _instance == null ? _instance = new GameObject("SteamManager").AddComponent<SteamManager>() : _instance;

    public static bool Initialized => Instance._initialized;

    private void Awake() => _initialized = true;

    internal static void Post(Action dispatch)
    {
        _ = Instance;
        Pending.Enqueue(dispatch);
    }

    private void Update()
    {
        for (var count = Pending.Count; count > 0; count--) Pending.Dequeue()();
    }
}
