/*
 * Holds saved progress as public serializable fields: dictionaries keyed by string for unlocked
 * items, their positions and rotations, and tracked stat counters; dictionaries keyed by int
 * holding char and float values for regular and night routes; plus an arcade highscore and two
 * endless-mode records.
 */
using System;
using DataPersistance.SerializableTypes;
using UnityEngine;

namespace DataPersistance
{
    [Serializable]
    public class GameData
    {
        public SerializableDictionary<string, bool> PuttablesUnlocked;
        public SerializableDictionary<int, char> RoutesNotes;
        public SerializableDictionary<int, char> NightRoutesNotes;
        public SerializableDictionary<int, float> RoutesScores;
        public SerializableDictionary<int, float> NightRoutesScores;
        public SerializableDictionary<string, Vector3> PuttablesPositions;
        public SerializableDictionary<string, Quaternion> PuttablesRotations;
        public SerializableDictionary<string, int> TrackedStats;
        public int Arcade8bitHighscore;
        public EndlessData HighscoreEndlessData;
        public EndlessData LastEndlessData;
        /// <summary>
        /// Creates every dictionary empty so a new save has no null collections. The EndlessData
        /// fields and the highscore keep their default values.
        /// </summary>
        public GameData()
        {
            PuttablesUnlocked = new SerializableDictionary<string, bool>();
            RoutesNotes = new SerializableDictionary<int, char>();
            NightRoutesNotes = new SerializableDictionary<int, char>();
            RoutesScores = new SerializableDictionary<int, float>();
            NightRoutesScores = new SerializableDictionary<int, float>();
            PuttablesPositions = new SerializableDictionary<string, Vector3>();
            PuttablesRotations = new SerializableDictionary<string, Quaternion>();
            TrackedStats = new SerializableDictionary<string, int>();
        }
    }
}
