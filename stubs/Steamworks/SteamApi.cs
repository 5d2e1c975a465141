// Stand-in for Steamworks.NET (Steam client API): a running client with an empty account; achievements, stats and leaderboards live in memory for the run (until EngineHost.Reset).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init() => true;

        public static void Shutdown() => CallResults.Clear();

        public static void RunCallbacks() => CallResults.Run();
    }

    public static class SteamUser
    {
        internal static readonly CSteamID LocalUser = new(76561190000000001UL);

        public static CSteamID GetSteamID() => LocalUser;
    }

    public static class SteamFriends
    {
        internal const string LocalPersonaName = "Player";

        /// <summary>
        /// There is no overlay to show; the address is printed instead.
        /// </summary>
        public static void ActivateGameOverlayToWebPage(string pchURL)
        {
            Console.WriteLine($"Steam overlay: {pchURL}");
        }

        public static string GetPersonaName() => LocalPersonaName;

        public static string GetFriendPersonaName(CSteamID steamIDFriend) =>
            steamIDFriend == SteamUser.LocalUser ? LocalPersonaName : "[unknown]";
    }

    public static class SteamUserStats
    {
        private class Board
        {
            public string Name;
            public readonly List<(int Score, int[] Details)> Scores = new();
        }

        private static readonly HashSet<string> Achievements = new();
        private static readonly Dictionary<string, int> Stats = new();
        private static readonly List<Board> Boards = new();
        private static readonly List<List<(int Rank, int Score, int[] Details)>> Downloads = new();

        // A new run (EngineHost.Reset) starts with an empty account again.
        static SteamUserStats() => UnityEngine.EngineHost.Resetting += () =>
        {
            Achievements.Clear();
            Stats.Clear();
            Boards.Clear();
            Downloads.Clear();
            CallResults.Clear();
        };

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = Achievements.Contains(pchName);
            return true;
        }

        /// <summary>
        /// The overlay's pop-up is printed when an achievement first unlocks.
        /// </summary>
        public static bool SetAchievement(string pchName)
        {
            if (Achievements.Add(pchName))
                Console.WriteLine($"Steam achievement unlocked: {pchName}");
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            Stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            Stats[pchName] = nData;
            return true;
        }

        public static bool StoreStats() => true;

        /// <summary>
        /// Every name is found; a board named for the first time starts empty.
        /// </summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            int index = Boards.FindIndex(b => b.Name == pchLeaderboardName);
            if (index < 0)
            {
                Boards.Add(new Board { Name = pchLeaderboardName });
                index = Boards.Count - 1;
            }

            return CallResults.Post(new LeaderboardFindResult_t
            {
                m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)index + 1),
                m_bLeaderboardFound = 1
            });
        }

        /// <summary>
        /// Keeps the best: the stand-in plays a single account, whose one row a higher score replaces.
        /// </summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard,
            ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            var board = GetBoard(hSteamLeaderboard);
            var details = (pScoreDetails ?? Array.Empty<int>()).Take(cScoreDetailsCount).ToArray();
            if (board != null && (board.Scores.Count == 0 || nScore > board.Scores[0].Score))
            {
                board.Scores.Clear();
                board.Scores.Add((nScore, details));
            }

            return CallResults.Post(new LeaderboardScoreUploaded_t
            {
                m_bSuccess = (byte)(board != null ? 1 : 0),
                m_hSteamLeaderboard = hSteamLeaderboard,
                m_nScore = nScore,
                m_nGlobalRankNew = board == null ? 0 : 1
            });
        }

        /// <summary>
        /// Global ranks nStart..nEnd (1-based, inclusive). The other request kinds return the same
        /// rows, since every row belongs to the local user.
        /// </summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard,
            ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            var board = GetBoard(hSteamLeaderboard);
            var rows = board == null
                ? new List<(int Rank, int Score, int[] Details)>()
                : board.Scores.Select((s, i) => (Rank: i + 1, s.Score, s.Details))
                    .Where(r => r.Rank >= nRangeStart && r.Rank <= nRangeEnd)
                    .ToList();
            Downloads.Add(rows);

            return CallResults.Post(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboard = hSteamLeaderboard,
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t((ulong)Downloads.Count),
                m_cEntryCount = rows.Count
            });
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index,
            out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default;
            int download = (int)hSteamLeaderboardEntries.m_SteamLeaderboardEntries - 1;
            if (download < 0 || download >= Downloads.Count || index < 0 || index >= Downloads[download].Count)
                return false;

            var row = Downloads[download][index];
            int count = Math.Min(row.Details.Length, pDetails == null ? 0 : Math.Min(cDetailsMax, pDetails.Length));
            Array.Copy(row.Details, pDetails ?? Array.Empty<int>(), count);
            pLeaderboardEntry = new LeaderboardEntry_t
            {
                m_steamIDUser = SteamUser.LocalUser,
                m_nGlobalRank = row.Rank,
                m_nScore = row.Score,
                m_cDetails = count
            };
            return true;
        }

        private static Board GetBoard(SteamLeaderboard_t handle)
        {
            int index = (int)handle.m_SteamLeaderboard - 1;
            return index >= 0 && index < Boards.Count ? Boards[index] : null;
        }
    }
}
