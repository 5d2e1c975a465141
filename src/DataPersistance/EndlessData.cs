using System;

namespace DataPersistance
{
    /// <summary>
    /// One endless run as saved. A struct, so the GameData fields are usable without being
    /// created; a Note of 0 (the default) means no run has been recorded.
    /// </summary>
    [Serializable]
    public struct EndlessData
    {
        public char Note;
        public float Score;
        public int StopsAmount;
        public float TimeSpent;
    }
}
