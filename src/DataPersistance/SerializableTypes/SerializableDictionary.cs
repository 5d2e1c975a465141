using System;
using System.Collections.Generic;
using UnityEngine;

namespace DataPersistance.SerializableTypes
{
    /// <summary>
    /// A Dictionary that Unity's serializer (and so JsonUtility) can store: the pairs are copied
    /// into two parallel lists before serializing and read back from them afterwards.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> keys = new List<TKey>();
        [SerializeField] private List<TValue> values = new List<TValue>();

        public void OnBeforeSerialize()
        {
            keys.Clear();
            values.Clear();
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                keys.Add(pair.Key);
                values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();

            if (keys.Count != values.Count)
            {
                Debug.LogError($"Saved dictionary has {keys.Count} keys but {values.Count} values; it is left empty.");
                return;
            }

            for (int i = 0; i < keys.Count; i++)
            {
                this[keys[i]] = values[i];
            }
        }
    }
}
