using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Utils
{
    /// <summary>
    /// Draws values with a probability proportional to their weight. The inspector edits the
    /// premade entries; InitializePremadeEntries copies them into the bag that GetRandom draws
    /// from (calling it twice without ClearBag stacks the entries). Entries of weight 0 or less
    /// are never drawn. Draws use UnityEngine.Random, so seeding it repeats them.
    /// </summary>
    [Serializable]
    public class WeightedRandomBag<T>
    {
        [Serializable]
        public struct Entry
        {
            public T Value;
            public float Weight;
        }

        [SerializeField] private List<Entry> premadeEntries = new();

        private readonly List<Entry> _entries = new();
        private float _totalWeight;

        public void InitializePremadeEntries()
        {
            foreach (var entry in premadeEntries)
            {
                if (entry.Weight <= 0f)
                    continue;
                _entries.Add(entry);
                _totalWeight += entry.Weight;
            }
        }

        public void ClearBag()
        {
            _entries.Clear();
            _totalWeight = 0f;
        }

        /// <summary>
        /// default(T) when the bag is empty.
        /// </summary>
        public T GetRandom()
        {
            if (_entries.Count == 0)
                return default;

            var roll = Random.Range(0f, _totalWeight);
            var accumulated = 0f;
            foreach (var entry in _entries)
            {
                accumulated += entry.Weight;
                if (roll < accumulated)
                    return entry.Value;
            }

            // A roll equal to the total (Random.Range includes its maximum) lands on the last entry.
            return _entries[_entries.Count - 1].Value;
        }
    }
}
