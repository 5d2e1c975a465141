using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;

/// <summary>
/// One downloaded leaderboard row.
/// </summary>
public class SteamLeaderboardEntry
{
    public int Rank;
    public string UserName;
    public int Score;
    public int[] Details;
}

/// <summary>
/// A leaderboard as the game tracks it: found (IsInitialized) and downloaded
/// (EntriesDownloaded) asynchronously, which callers poll.
/// </summary>
public class SteamLeaderboard
{
    public SteamLeaderboard_t Handle;
    public bool IsInitialized;
    public bool EntriesDownloaded;
    public List<SteamLeaderboardEntry> Entries = new();
    /// <summary>
    /// Rank of the player's own best row in the last download; 0 when it holds none.
    /// </summary>
    public int UserRank;
    internal readonly List<(int Score, int[] Details)> PendingUploads = new();
    internal CallResult<LeaderboardFindResult_t> FindResult;
    internal CallResult<LeaderboardScoresDownloaded_t> DownloadResult;
}

/// <summary>
/// The game's wrapper around the Steam client: achievements, stats and leaderboards. It lives
/// across scenes and is created on first use. When Steam is not running every call does nothing
/// and leaderboards never initialize.
/// </summary>
public class SteamManager : MonoBehaviour
{
    private const int MaxDetails = 64;
    /// <summary>
    /// DownloadScores asks for this many rows per page.
    /// </summary>
    private const int EntriesPerPage = 10;

    private static SteamManager _instance;

    public static SteamManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new GameObject(nameof(SteamManager)).AddComponent<SteamManager>();
            return _instance;
        }
    }

    public static bool Initialized { get; private set; }

    public static Dictionary<string, SteamLeaderboard> Leaderboards { get; } = new();

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);

        if (!Initialized)
        {
            Initialized = SteamAPI.Init();
            if (!Initialized)
                Debug.LogWarning("Steam is not running; achievements, stats and leaderboards are off.");
        }
    }

    private void Update()
    {
        if (Initialized)
            SteamAPI.RunCallbacks();
    }

    private void OnDestroy()
    {
        if (_instance != this)
            return;

        _instance = null;
        if (Initialized)
        {
            SteamAPI.Shutdown();
            Initialized = false;
            Leaderboards.Clear();
        }
    }

    public void UnlockAchievement(string id)
    {
        if (!Initialized || IsAchievementUnlocked(id))
            return;

        SteamUserStats.SetAchievement(id);
        SteamUserStats.StoreStats();
    }

    public bool IsAchievementUnlocked(string id) =>
        Initialized && SteamUserStats.GetAchievement(id, out var achieved) && achieved;

    public void IncreaseStat(string name, int amount)
    {
        if (!Initialized)
            return;

        SteamUserStats.GetStat(name, out int value);
        SteamUserStats.SetStat(name, value + amount);
        SteamUserStats.StoreStats();
    }

    /// <summary>
    /// Registers the leaderboard at once and marks it initialized when Steam has found it. A
    /// board already requested is left alone.
    /// </summary>
    public void FindLeaderboard(string name)
    {
        if (!Initialized || Leaderboards.ContainsKey(name))
            return;

        var leaderboard = new SteamLeaderboard();
        Leaderboards[name] = leaderboard;
        leaderboard.FindResult = CallResult<LeaderboardFindResult_t>.Create((result, ioFailure) =>
        {
            if (ioFailure || result.m_bLeaderboardFound == 0)
                return;

            leaderboard.Handle = result.m_hSteamLeaderboard;
            leaderboard.IsInitialized = true;
            foreach (var (score, details) in leaderboard.PendingUploads)
                Upload(leaderboard, score, details);
            leaderboard.PendingUploads.Clear();
        });
        leaderboard.FindResult.Set(SteamUserStats.FindLeaderboard(name));
    }

    /// <summary>
    /// Downloads the top pages × 10 rows; EntriesDownloaded turns true when they have arrived.
    /// </summary>
    public void DownloadScores(string name, int pages)
    {
        if (!Initialized || !Leaderboards.TryGetValue(name, out var leaderboard) || !leaderboard.IsInitialized)
            return;

        leaderboard.EntriesDownloaded = false;
        leaderboard.DownloadResult = CallResult<LeaderboardScoresDownloaded_t>.Create((result, ioFailure) =>
        {
            leaderboard.Entries = new List<SteamLeaderboardEntry>();
            leaderboard.UserRank = 0;
            for (int i = 0; !ioFailure && i < result.m_cEntryCount; i++)
            {
                var details = new int[MaxDetails];
                if (!SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries, i, out var entry, details, MaxDetails))
                    continue;

                bool isPlayer = entry.m_steamIDUser == SteamUser.GetSteamID();
                if (isPlayer && leaderboard.UserRank == 0)
                    leaderboard.UserRank = entry.m_nGlobalRank;

                leaderboard.Entries.Add(new SteamLeaderboardEntry
                {
                    Rank = entry.m_nGlobalRank,
                    UserName = isPlayer ? SteamFriends.GetPersonaName() : SteamFriends.GetFriendPersonaName(entry.m_steamIDUser),
                    Score = entry.m_nScore,
                    Details = details.Take(entry.m_cDetails).ToArray()
                });
            }
            leaderboard.EntriesDownloaded = true;
        });
        leaderboard.DownloadResult.Set(SteamUserStats.DownloadLeaderboardEntries(leaderboard.Handle,
            ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, pages * EntriesPerPage));
    }

    /// <summary>
    /// The rows of the last download, best first; empty before any download.
    /// </summary>
    public List<SteamLeaderboardEntry> GetLeaderboardEntries(string name) =>
        Leaderboards.TryGetValue(name, out var leaderboard) ? leaderboard.Entries : new List<SteamLeaderboardEntry>();

    public int GetUserRank(string name) =>
        Leaderboards.TryGetValue(name, out var leaderboard) ? leaderboard.UserRank : 0;

    /// <summary>
    /// Keeps the player's best score. Before the board is found the score waits and is uploaded
    /// as soon as it is.
    /// </summary>
    public void UpdateScore(string name, int score, int[] details)
    {
        if (!Initialized)
            return;

        FindLeaderboard(name);
        var leaderboard = Leaderboards[name];
        if (leaderboard.IsInitialized)
            Upload(leaderboard, score, details);
        else
            leaderboard.PendingUploads.Add((score, details));
    }

    private static void Upload(SteamLeaderboard leaderboard, int score, int[] details)
    {
        details ??= new int[0];
        SteamUserStats.UploadLeaderboardScore(leaderboard.Handle,
            ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, details, details.Length);
    }
}
