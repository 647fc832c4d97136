/*
 * Lets Unity's serializer save a SortedDictionary. Before serializing it copies every pair into a
 * serialized list of key/value entries, and after deserializing it rebuilds the dictionary from
 * that list. Both steps reorder the list by value, so the inspector shows entries by value while
 * the dictionary itself stays ordered by key.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Sorted Dictionary with sortability in the Unity inspector
/// </summary>
/// <typeparam name="TKey">Cannnot be a component type or array type</typeparam>
/// <typeparam name="TValue">Cannnot be a component type</typeparam>
[System.Serializable]
public class SortedSerializableDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField]
    List<SerializableDictionaryEntry> _entries = new List<SerializableDictionaryEntry>();

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
        // Cleared first so each pass mirrors the dictionary's current contents with no entries
        // left over.
        _entries.Clear();

        foreach (var kvp in this)
        {
            _entries.Add(new SerializableDictionaryEntry(kvp.Key, kvp.Value));
        }

        // OrderBy uses TValue's default comparer, so TValue must be comparable once there are two
        // or more entries.
        _entries = _entries.OrderBy(x => x.Value).ToList();
    }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        Clear();

        foreach (var entry in _entries)
        {
            // Add throws on a repeated key, so the list must hold each key only once.
            Add(entry.Key, entry.Value);
        }

        _entries = _entries.OrderBy(x => x.Value).ToList();
    }

    [System.Serializable]
    internal struct SerializableDictionaryEntry
    {
        [SerializeField]
        private TKey _key;
        [SerializeField]
        private TValue _value;

        public TKey Key { get => _key; }
        public TValue Value { get => _value; }

        public SerializableDictionaryEntry(TKey key, TValue value)
        {
            _key = key;
            _value = value;
        }
    }
}
