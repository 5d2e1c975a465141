/*
 * Keeps a fixed set of named integer gameplay stats in one dictionary, exposes each through a
 * typed property, and copies them into and out of the save data. Awake publishes the component
 * through the socket asset, seeds every key with zero and hands the dictionary to the whiteboard
 * if one is assigned. LoadData then overwrites whichever keys the save holds and refreshes the
 * whiteboard, while SaveData writes every key back. Three properties act as records whose setters
 * ignore values that are not higher. Each frame, Update tests two of those records against
 * thresholds and asks SteamManager to unlock an achievement.
 */
using System.Collections.Generic;
using DataPersistance;
using Hub;
using UnityEngine;

namespace Stats
{
    /// <summary>
    /// Serves as the IStatsManager published through the socket and as a save participant. SaveData
    /// and every property getter read keys by indexer, so they throw KeyNotFoundException if called
    /// before Awake has seeded the dictionary.
    /// </summary>
    public class StatsManager : MonoBehaviour, IStatsManager, IDataPersistance
    {
        /// <summary>
        /// Shared asset through which other components reach this manager. Awake dereferences it
        /// before seeding any stat, so leaving it unassigned makes Awake throw and leaves the
        /// dictionary empty.
        /// </summary>
        [SerializeField] private StatsManagerSocket statsManagerSocket;
        /// <summary>
        /// Optional display. Awake and LoadData both check it for null before passing it the
        /// dictionary, so a scene without one still tracks and saves stats.
        /// </summary>
        [SerializeField] private StatsWhiteboard     statsWhiteboard;

        #region Stats and their wrappers

        /// <summary>
        /// Single store for all stats, keyed by literal strings that must match exactly in the
        /// property, Awake, LoadData and SaveData. A stat added in only some of these places
        /// behaves badly: a getter or SaveData on an unseeded key throws, while a setter on one
        /// silently adds it.
        /// </summary>
        private Dictionary<string, int> _trackedStats = new();

        /// <summary>
        /// Every plain counter follows this pattern: the getter reads the dictionary and the setter
        /// overwrites the value with no checks, so negative values or lowered counts are accepted.
        /// Callers increment with +=; for example, a stored 4 becomes 5 after RoutesCompleted += 1,
        /// which reads then writes the same key.
        /// </summary>
        public int RoutesCompleted
        {
            get
            {
                return _trackedStats["RoutesCompleted"];
            }
            set
            {
                _trackedStats["RoutesCompleted"] = value;
            }
        }

        public int StopsVisited
        {
            get
            {
                return _trackedStats["StopsVisited"];
            }
            set
            {
                _trackedStats["StopsVisited"] = value;
            }
        }

        public int PassengersServed
        {
            get
            {
                return _trackedStats["PassengersServed"];
            }
            set
            {
                _trackedStats["PassengersServed"] = value;
            }
        }

        public int MoneyEarned
        {
            get
            {
                return _trackedStats["MoneyEarned"];
            }
            set
            {
                _trackedStats["MoneyEarned"] = value;
            }
        }

        public int TicketsIssued
        {
            get
            {
                return _trackedStats["TicketsIssued"];
            }
            set
            {
                _trackedStats["TicketsIssued"] = value;
            }
        }

        /// <summary>
        /// Kept under its own key. Nothing here ties it to TicketsIssued, so the two totals stay
        /// consistent only if callers update both.
        /// </summary>
        public int TicketsIssuedToScammers
        {
            get
            {
                return _trackedStats["TicketsIssuedToScammers"];
            }
            set
            {
                _trackedStats["TicketsIssuedToScammers"] = value;
            }
        }

        public int TicketInspectorsMet
        {
            get
            {
                return _trackedStats["TicketInspectorsMet"];
            }
            set
            {
                _trackedStats["TicketInspectorsMet"] = value;
            }
        }

        /// <summary>
        /// Independent of TicketInspectorsMet; nothing keeps this count at or below that one.
        /// </summary>
        public int TicketInspectorsSentAway
        {
            get
            {
                return _trackedStats["TicketInspectorsSentAway"];
            }
            set
            {
                _trackedStats["TicketInspectorsSentAway"] = value;
            }
        }

        public int GoodsBought
        {
            get
            {
                return _trackedStats["GoodsBought"];
            }
            set
            {
                _trackedStats["GoodsBought"] = value;
            }
        }

        public int FightsStarted
        {
            get
            {
                return _trackedStats["FightsStarted"];
            }
            set
            {
                _trackedStats["FightsStarted"] = value;
            }
        }

        /// <summary>
        /// Independent of FightsStarted; a win is reflected there only if the caller also updates
        /// that property.
        /// </summary>
        public int FightsWon
        {
            get
            {
                return _trackedStats["FightsWon"];
            }
            set
            {
                _trackedStats["FightsWon"] = value;
            }
        }

        public int PassengersEjected
        {
            get
            {
                return _trackedStats["PassengersEjected"];
            }
            set
            {
                _trackedStats["PassengersEjected"] = value;
            }
        }

        /// <summary>
        /// Counts only what callers write to it. An innocent ejection also shows in
        /// PassengersEjected only if the caller updates that property as well.
        /// </summary>
        public int InnocentPassengersEjected
        {
            get
            {
                return _trackedStats["InnocentPassengersEjected"];
            }
            set
            {
                _trackedStats["InnocentPassengersEjected"] = value;
            }
        }

        public int ValuablesStolen
        {
            get
            {
                return _trackedStats["ValuablesStolen"];
            }
            set
            {
                _trackedStats["ValuablesStolen"] = value;
            }
        }

        /// <summary>
        /// Record value rather than a counter: callers pass the current figure and the setter keeps
        /// the higher of it and the stored one. With 12 stored, assigning 9 changes nothing and
        /// assigning 15 stores 15. Update reads it each frame for the 30-passenger achievement.
        /// </summary>
        public int MaxPassengersOnBoard
        {
            get
            {
                return _trackedStats["MaxPassengersOnBoard"];
            }
            set
            {
                // Strict comparison, so an equal value is a no-op, and negative inputs are ignored
                // while the stored value is zero or more.
                if (value > _trackedStats["MaxPassengersOnBoard"])
                {
                    _trackedStats["MaxPassengersOnBoard"] = value;
                }
            }
        }

        /// <summary>
        /// Same record rule as MaxPassengersOnBoard. The setter does not sum anything, so the
        /// caller must pass the full amount for the route; using += here would add to the record
        /// before comparing.
        /// </summary>
        public int MostMoneyEarnedOnARoute
        {
            get
            {
                return _trackedStats["MostMoneyEarnedOnARoute"];
            }
            set
            {
                if (value > _trackedStats["MostMoneyEarnedOnARoute"])
                {
                    _trackedStats["MostMoneyEarnedOnARoute"] = value;
                }
            }
        }

        /// <summary>
        /// Record of the highest balance reported by callers; Update unlocks an achievement once it
        /// reaches 1000. A later drop in the balance leaves the record untouched.
        /// </summary>
        public int MostMoneyHeld
        {
            get
            {
                return _trackedStats["MostMoneyHeld"];
            }
            set
            {
                if (value > _trackedStats["MostMoneyHeld"])
                {
                    _trackedStats["MostMoneyHeld"] = value;
                }
            }
        }

        /// <summary>
        /// Start of the second group of counters, seeded in their own block in Awake. They use the
        /// same unchecked get and set pattern as the first group.
        /// </summary>
        public int SodaBottlesCaught
        {
            get
            {
                return _trackedStats["SodaBottlesCaught"];
            }
            set
            {
                _trackedStats["SodaBottlesCaught"] = value;
            }
        }

        public int ChickensCaught
        {
            get
            {
                return _trackedStats["ChickensCaught"];
            }
            set
            {
                _trackedStats["ChickensCaught"] = value;
            }
        }

        public int PicklesCollected
        {
            get
            {
                return _trackedStats["PicklesCollected"];
            }
            set
            {
                _trackedStats["PicklesCollected"] = value;
            }
        }

        public int PassengersPerfumed
        {
            get
            {
                return _trackedStats["PassengersPerfumed"];
            }
            set
            {
                _trackedStats["PassengersPerfumed"] = value;
            }
        }

        public int SpillsCleaned
        {
            get
            {
                return _trackedStats["SpillsCleaned"];
            }
            set
            {
                _trackedStats["SpillsCleaned"] = value;
            }
        }

        public int PassengersWiped
        {
            get
            {
                return _trackedStats["PassengersWiped"];
            }
            set
            {
                _trackedStats["PassengersWiped"] = value;
            }
        }

        public int BeachBallsCollected
        {
            get
            {
                return _trackedStats["BeachBallsCollected"];
            }
            set
            {
                _trackedStats["BeachBallsCollected"] = value;
            }
        }

        public int HotCornsCollected
        {
            get
            {
                return _trackedStats["HotCornsCollected"];
            }
            set
            {
                _trackedStats["HotCornsCollected"] = value;
            }
        }

        public int PassengersUnpierced
        {
            get
            {
                return _trackedStats["PassengersUnpierced"];
            }
            set
            {
                _trackedStats["PassengersUnpierced"] = value;
            }
        }

        public int OxygenTanksCollected
        {
            get
            {
                return _trackedStats["OxygenTanksCollected"];
            }
            set
            {
                _trackedStats["OxygenTanksCollected"] = value;
            }
        }

        public int BlackHolesCollected
        {
            get
            {
                return _trackedStats["BlackHolesCollected"];
            }
            set
            {
                _trackedStats["BlackHolesCollected"] = value;
            }
        }

        public int WindowsRepaired
        {
            get
            {
                return _trackedStats["WindowsRepaired"];
            }
            set
            {
                _trackedStats["WindowsRepaired"] = value;
            }
        }

        public int DinosCaught
        {
            get
            {
                return _trackedStats["DinosCaught"];
            }
            set
            {
                _trackedStats["DinosCaught"] = value;
            }
        }

        public int TorchesCollected
        {
            get
            {
                return _trackedStats["TorchesCollected"];
            }
            set
            {
                _trackedStats["TorchesCollected"] = value;
            }
        }

        public int SpearsCollected
        {
            get
            {
                return _trackedStats["SpearsCollected"];
            }
            set
            {
                _trackedStats["SpearsCollected"] = value;
            }
        }

        public int CloudsBlownAway
        {
            get
            {
                return _trackedStats["CloudsBlownAway"];
            }
            set
            {
                _trackedStats["CloudsBlownAway"] = value;
            }
        }

        public int PufferfishCollected
        {
            get
            {
                return _trackedStats["PufferfishCollected"];
            }
            set
            {
                _trackedStats["PufferfishCollected"] = value;
            }
        }

        public int CrabsCollected
        {
            get
            {
                return _trackedStats["CrabsCollected"];
            }
            set
            {
                _trackedStats["CrabsCollected"] = value;
            }
        }

        /// <summary>
        /// Last key in the set; any new stat needs matching lines in Awake, LoadData and SaveData
        /// as well as its property.
        /// </summary>
        public int JellyfishCollected
        {
            get
            {
                return _trackedStats["JellyfishCollected"];
            }
            set
            {
                _trackedStats["JellyfishCollected"] = value;
            }
        }

        #endregion

        /// <summary>
        /// Seeds every key with zero. Because LoadData only overwrites keys it finds, stats absent
        /// from a save keep these zeros. Add throws ArgumentException on a key already present, so
        /// each string here must appear once.
        /// </summary>
        void Awake()
        {
            // Overwrites whatever manager the socket held before, so the most recently awakened
            // StatsManager is the one other code reaches.
            statsManagerSocket.Instance = this;

            _trackedStats.Add("RoutesCompleted", 0);
            _trackedStats.Add("StopsVisited", 0);
            _trackedStats.Add("PassengersServed", 0);
            _trackedStats.Add("MoneyEarned", 0);
            _trackedStats.Add("TicketsIssued", 0);
            _trackedStats.Add("TicketsIssuedToScammers", 0);
            _trackedStats.Add("TicketInspectorsMet", 0);
            _trackedStats.Add("TicketInspectorsSentAway", 0);
            _trackedStats.Add("GoodsBought", 0);
            _trackedStats.Add("FightsStarted", 0);
            _trackedStats.Add("FightsWon", 0);
            _trackedStats.Add("PassengersEjected", 0);
            _trackedStats.Add("InnocentPassengersEjected", 0);
            _trackedStats.Add("ValuablesStolen", 0);
            _trackedStats.Add("MaxPassengersOnBoard", 0);
            _trackedStats.Add("MostMoneyEarnedOnARoute", 0);
            _trackedStats.Add("MostMoneyHeld", 0);

            // Second block, matching the second group of properties; lookups do not depend on
            // insertion order.
            _trackedStats.Add("SodaBottlesCaught", 0);
            _trackedStats.Add("ChickensCaught", 0);
            _trackedStats.Add("PicklesCollected", 0);
            _trackedStats.Add("PassengersPerfumed", 0);
            _trackedStats.Add("SpillsCleaned", 0);
            _trackedStats.Add("PassengersWiped", 0);
            _trackedStats.Add("BeachBallsCollected", 0);
            _trackedStats.Add("HotCornsCollected", 0);
            _trackedStats.Add("PassengersUnpierced", 0);
            _trackedStats.Add("OxygenTanksCollected", 0);
            _trackedStats.Add("BlackHolesCollected", 0);
            _trackedStats.Add("WindowsRepaired", 0);
            _trackedStats.Add("DinosCaught", 0);
            _trackedStats.Add("TorchesCollected", 0);
            _trackedStats.Add("SpearsCollected", 0);
            _trackedStats.Add("CloudsBlownAway", 0);
            _trackedStats.Add("PufferfishCollected", 0);
            _trackedStats.Add("CrabsCollected", 0);
            _trackedStats.Add("JellyfishCollected", 0);

            // Called after all keys exist, so the whiteboard receives the full set of stats, all
            // zero at this point.
            if (statsWhiteboard != null)
            {
                statsWhiteboard.PopulateStats(_trackedStats);
            }
        }

        /// <summary>
        /// Copies saved values key by key, checking each with ContainsKey so a save lacking a stat
        /// leaves that stat at its current value instead of throwing. Writes go straight to the
        /// dictionary, bypassing the record setters, so a loaded maximum replaces a higher
        /// in-memory one; a stored MostMoneyHeld of 500 with 200 in the save becomes 200.
        /// data.TrackedStats is dereferenced without a null check.
        /// </summary>
        public void LoadData(GameData data)
        {
            if (data.TrackedStats.ContainsKey("RoutesCompleted"))
            {
                _trackedStats["RoutesCompleted"] = data.TrackedStats["RoutesCompleted"];
            }

            if (data.TrackedStats.ContainsKey("StopsVisited"))
            {
                _trackedStats["StopsVisited"] = data.TrackedStats["StopsVisited"];
            }

            if (data.TrackedStats.ContainsKey("PassengersServed"))
            {
                _trackedStats["PassengersServed"] = data.TrackedStats["PassengersServed"];
            }

            if (data.TrackedStats.ContainsKey("MoneyEarned"))
            {
                _trackedStats["MoneyEarned"] = data.TrackedStats["MoneyEarned"];
            }

            if (data.TrackedStats.ContainsKey("TicketsIssued"))
            {
                _trackedStats["TicketsIssued"] = data.TrackedStats["TicketsIssued"];
            }

            if (data.TrackedStats.ContainsKey("TicketsIssuedToScammers"))
            {
                _trackedStats["TicketsIssuedToScammers"] = data.TrackedStats["TicketsIssuedToScammers"];
            }

            if (data.TrackedStats.ContainsKey("TicketInspectorsMet"))
            {
                _trackedStats["TicketInspectorsMet"] = data.TrackedStats["TicketInspectorsMet"];
            }

            if (data.TrackedStats.ContainsKey("TicketInspectorsSentAway"))
            {
                _trackedStats["TicketInspectorsSentAway"] = data.TrackedStats["TicketInspectorsSentAway"];
            }

            if (data.TrackedStats.ContainsKey("GoodsBought"))
            {
                _trackedStats["GoodsBought"] = data.TrackedStats["GoodsBought"];
            }

            if (data.TrackedStats.ContainsKey("FightsStarted"))
            {
                _trackedStats["FightsStarted"] = data.TrackedStats["FightsStarted"];
            }

            if (data.TrackedStats.ContainsKey("FightsWon"))
            {
                _trackedStats["FightsWon"] = data.TrackedStats["FightsWon"];
            }

            if (data.TrackedStats.ContainsKey("PassengersEjected"))
            {
                _trackedStats["PassengersEjected"] = data.TrackedStats["PassengersEjected"];
            }

            if (data.TrackedStats.ContainsKey("InnocentPassengersEjected"))
            {
                _trackedStats["InnocentPassengersEjected"] = data.TrackedStats["InnocentPassengersEjected"];
            }

            if (data.TrackedStats.ContainsKey("ValuablesStolen"))
            {
                _trackedStats["ValuablesStolen"] = data.TrackedStats["ValuablesStolen"];
            }

            // Direct write: unlike the property setter, this replaces the record even when the
            // saved value is lower.
            if (data.TrackedStats.ContainsKey("MaxPassengersOnBoard"))
            {
                _trackedStats["MaxPassengersOnBoard"] = data.TrackedStats["MaxPassengersOnBoard"];
            }

            if (data.TrackedStats.ContainsKey("MostMoneyEarnedOnARoute"))
            {
                _trackedStats["MostMoneyEarnedOnARoute"] = data.TrackedStats["MostMoneyEarnedOnARoute"];
            }

            if (data.TrackedStats.ContainsKey("MostMoneyHeld"))
            {
                _trackedStats["MostMoneyHeld"] = data.TrackedStats["MostMoneyHeld"];
            }

            if (data.TrackedStats.ContainsKey("SodaBottlesCaught"))
            {
                _trackedStats["SodaBottlesCaught"] = data.TrackedStats["SodaBottlesCaught"];
            }

            if (data.TrackedStats.ContainsKey("ChickensCaught"))
            {
                _trackedStats["ChickensCaught"] = data.TrackedStats["ChickensCaught"];
            }

            if (data.TrackedStats.ContainsKey("PicklesCollected"))
            {
                _trackedStats["PicklesCollected"] = data.TrackedStats["PicklesCollected"];
            }

            if (data.TrackedStats.ContainsKey("PassengersPerfumed"))
            {
                _trackedStats["PassengersPerfumed"] = data.TrackedStats["PassengersPerfumed"];
            }

            if (data.TrackedStats.ContainsKey("SpillsCleaned"))
            {
                _trackedStats["SpillsCleaned"] = data.TrackedStats["SpillsCleaned"];
            }

            if (data.TrackedStats.ContainsKey("PassengersWiped"))
            {
                _trackedStats["PassengersWiped"] = data.TrackedStats["PassengersWiped"];
            }

            if (data.TrackedStats.ContainsKey("BeachBallsCollected"))
            {
                _trackedStats["BeachBallsCollected"] = data.TrackedStats["BeachBallsCollected"];
            }

            if (data.TrackedStats.ContainsKey("HotCornsCollected"))
            {
                _trackedStats["HotCornsCollected"] = data.TrackedStats["HotCornsCollected"];
            }

            if (data.TrackedStats.ContainsKey("PassengersUnpierced"))
            {
                _trackedStats["PassengersUnpierced"] = data.TrackedStats["PassengersUnpierced"];
            }

            if (data.TrackedStats.ContainsKey("OxygenTanksCollected"))
            {
                _trackedStats["OxygenTanksCollected"] = data.TrackedStats["OxygenTanksCollected"];
            }

            if (data.TrackedStats.ContainsKey("BlackHolesCollected"))
            {
                _trackedStats["BlackHolesCollected"] = data.TrackedStats["BlackHolesCollected"];
            }

            if (data.TrackedStats.ContainsKey("WindowsRepaired"))
            {
                _trackedStats["WindowsRepaired"] = data.TrackedStats["WindowsRepaired"];
            }

            if (data.TrackedStats.ContainsKey("DinosCaught"))
            {
                _trackedStats["DinosCaught"] = data.TrackedStats["DinosCaught"];
            }

            if (data.TrackedStats.ContainsKey("TorchesCollected"))
            {
                _trackedStats["TorchesCollected"] = data.TrackedStats["TorchesCollected"];
            }

            if (data.TrackedStats.ContainsKey("SpearsCollected"))
            {
                _trackedStats["SpearsCollected"] = data.TrackedStats["SpearsCollected"];
            }

            if (data.TrackedStats.ContainsKey("CloudsBlownAway"))
            {
                _trackedStats["CloudsBlownAway"] = data.TrackedStats["CloudsBlownAway"];
            }

            if (data.TrackedStats.ContainsKey("PufferfishCollected"))
            {
                _trackedStats["PufferfishCollected"] = data.TrackedStats["PufferfishCollected"];
            }

            if (data.TrackedStats.ContainsKey("CrabsCollected"))
            {
                _trackedStats["CrabsCollected"] = data.TrackedStats["CrabsCollected"];
            }

            // Only the keys named in this method are read; any other entries in the save's
            // dictionary are left unused.
            if (data.TrackedStats.ContainsKey("JellyfishCollected"))
            {
                _trackedStats["JellyfishCollected"] = data.TrackedStats["JellyfishCollected"];
            }

            // Refreshes the display with the loaded values, mirroring the call in Awake.
            if (statsWhiteboard != null)
            {
                statsWhiteboard.PopulateStats(_trackedStats);
            }
        }

        /// <summary>
        /// Writes every tracked key into the save through the indexer, which adds missing keys and
        /// overwrites existing ones; entries in data.TrackedStats not named here are left as they
        /// were. Reading _trackedStats by indexer means this throws if Awake has not seeded the
        /// keys.
        /// </summary>
        public void SaveData(ref GameData data)
        {
            data.TrackedStats["RoutesCompleted"] = _trackedStats["RoutesCompleted"];
            data.TrackedStats["StopsVisited"]    = _trackedStats["StopsVisited"];
            data.TrackedStats["PassengersServed"] = _trackedStats["PassengersServed"];
            data.TrackedStats["MoneyEarned"]      = _trackedStats["MoneyEarned"];
            data.TrackedStats["TicketsIssued"]       = _trackedStats["TicketsIssued"];
            data.TrackedStats["TicketsIssuedToScammers"] = _trackedStats["TicketsIssuedToScammers"];
            data.TrackedStats["TicketInspectorsMet"]  = _trackedStats["TicketInspectorsMet"];
            data.TrackedStats["TicketInspectorsSentAway"] = _trackedStats["TicketInspectorsSentAway"];
            data.TrackedStats["GoodsBought"]        = _trackedStats["GoodsBought"];
            data.TrackedStats["FightsStarted"]      = _trackedStats["FightsStarted"];
            data.TrackedStats["FightsWon"]          = _trackedStats["FightsWon"];
            data.TrackedStats["PassengersEjected"] = _trackedStats["PassengersEjected"];
            data.TrackedStats["InnocentPassengersEjected"] = _trackedStats["InnocentPassengersEjected"];
            data.TrackedStats["ValuablesStolen"]   = _trackedStats["ValuablesStolen"];
            // Record values are saved as they stand, so after a reload the record setters compare
            // against the saved maximum.
            data.TrackedStats["MaxPassengersOnBoard"] = _trackedStats["MaxPassengersOnBoard"];
            data.TrackedStats["MostMoneyEarnedOnARoute"] = _trackedStats["MostMoneyEarnedOnARoute"];
            data.TrackedStats["MostMoneyHeld"]      = _trackedStats["MostMoneyHeld"];
            data.TrackedStats["SodaBottlesCaught"]  = _trackedStats["SodaBottlesCaught"];
            data.TrackedStats["ChickensCaught"]     = _trackedStats["ChickensCaught"];
            data.TrackedStats["PicklesCollected"]   = _trackedStats["PicklesCollected"];
            data.TrackedStats["PassengersPerfumed"] = _trackedStats["PassengersPerfumed"];
            data.TrackedStats["SpillsCleaned"]      = _trackedStats["SpillsCleaned"];
            data.TrackedStats["PassengersWiped"]    = _trackedStats["PassengersWiped"];
            data.TrackedStats["BeachBallsCollected"] = _trackedStats["BeachBallsCollected"];
            data.TrackedStats["HotCornsCollected"]  = _trackedStats["HotCornsCollected"];
            data.TrackedStats["PassengersUnpierced"] = _trackedStats["PassengersUnpierced"];
            data.TrackedStats["OxygenTanksCollected"] = _trackedStats["OxygenTanksCollected"];
            data.TrackedStats["BlackHolesCollected"] = _trackedStats["BlackHolesCollected"];
            data.TrackedStats["WindowsRepaired"] = _trackedStats["WindowsRepaired"];
            data.TrackedStats["DinosCaught"]        = _trackedStats["DinosCaught"];
            data.TrackedStats["TorchesCollected"]   = _trackedStats["TorchesCollected"];
            data.TrackedStats["SpearsCollected"]    = _trackedStats["SpearsCollected"];
            data.TrackedStats["CloudsBlownAway"]    = _trackedStats["CloudsBlownAway"];
            data.TrackedStats["PufferfishCollected"] = _trackedStats["PufferfishCollected"];
            data.TrackedStats["CrabsCollected"]     = _trackedStats["CrabsCollected"];
            data.TrackedStats["JellyfishCollected"] = _trackedStats["JellyfishCollected"];
        }

        /// <summary>
        /// Polls two record stats every frame. No flag remembers an unlock, so once a threshold is
        /// met UnlockAchievement is called again on every following frame.
        /// </summary>
        void Update()
        {
            // Inclusive threshold: a record of 30 unlocks, 29 does not. Since the record only
            // rises through its setter, the condition stays true once met unless a load lowers it.
            if (MaxPassengersOnBoard >= 30)
            {
                SteamManager.Instance.UnlockAchievement("ACH_STATS_30_PASSENGERS_ON_BOARD");
            }

            // Same inclusive test for the money record: 1000 unlocks, 999 does not.
            if (MostMoneyHeld >= 1000)
            {
                SteamManager.Instance.UnlockAchievement("ACH_STATS_HAVE_1000_MONEY");
            }
        }
    }
}
