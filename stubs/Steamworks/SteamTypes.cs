// Stand-in for Steamworks.NET (Steam client API): handles, call results and result structs, as the game's SteamManager uses them.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;
        public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;
        public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public CSteamID(ulong value) { m_SteamID = value; }
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID other && Equals(other);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2,
        k_ELeaderboardDataRequestUsers = 3
    }

    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodNone = 0,
        k_ELeaderboardUploadScoreMethodKeepBest = 1,
        k_ELeaderboardUploadScoreMethodForceUpdate = 2
    }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    public struct LeaderboardScoreUploaded_t
    {
        public byte m_bSuccess;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public int m_nScore;
        public int m_nGlobalRankNew;
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
        public int m_cDetails;
    }

    /// <summary>
    /// Delivers the result of one asynchronous call to its handler during SteamAPI.RunCallbacks.
    /// </summary>
    public sealed class CallResult<T> where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate _func;
        private ulong _call;

        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T> { _func = func };

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
                _func = func;
            _call = hAPICall.m_SteamAPICall;
            CallResults.Listen(_call, result => _func?.Invoke((T)result, false));
        }
    }

    /// <summary>
    /// Results posted by the stand-in's calls, handed out on the next SteamAPI.RunCallbacks.
    /// </summary>
    internal static class CallResults
    {
        private static ulong _lastCall;
        private static readonly Dictionary<ulong, object> Posted = new();
        private static readonly Dictionary<ulong, Action<object>> Listeners = new();

        public static SteamAPICall_t Post(object result)
        {
            var call = ++_lastCall;
            Posted[call] = result;
            return new SteamAPICall_t(call);
        }

        public static void Listen(ulong call, Action<object> listener) => Listeners[call] = listener;

        /// <summary>
        /// Only results posted before this run are delivered; results nobody listens to are
        /// dropped, as the client does.
        /// </summary>
        public static void Run()
        {
            foreach (var call in new List<ulong>(Posted.Keys))
            {
                var result = Posted[call];
                Posted.Remove(call);
                if (Listeners.Remove(call, out var listener))
                    listener(result);
            }
        }

        public static void Clear()
        {
            Posted.Clear();
            Listeners.Clear();
        }
    }
}
