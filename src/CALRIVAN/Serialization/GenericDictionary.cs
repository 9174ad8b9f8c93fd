/*
 * A Dictionary that Unity can serialize by mirroring its contents into parallel key and value
 * lists. Before serialization both lists are rebuilt from the dictionary. After deserialization
 * the dictionary is cleared and refilled pair by pair by index; if a key repeats, the last value
 * wins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class GenericDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> keys = new List<TKey>();
        [SerializeField] private List<TValue> values = new List<TValue>();

        public void Add(KeyValuePair<TKey, TValue> pair)
        {
            Add(pair.Key, pair.Value);
        }

        public void OnBeforeSerialize()
        {
            keys = new List<TKey>(Keys);
            values = new List<TValue>(Values);
        }

        public void OnAfterDeserialize()
        {
            Clear();
            for (var i = 0; i < keys.Count; i++)
            {
                this[keys[i]] = values[i];
            }
        }
    }
}
