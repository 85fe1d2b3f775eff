/*
 * Stores each value under one of two keys, first if non-null, else second; lookups search both
 * maps.
 */
using System.Collections.Generic;

public class MultyKeyDictionary<Key, Value>
{
    private readonly Dictionary<Key, Value> _firstKeyDictionary = new Dictionary<Key, Value>();

    private readonly Dictionary<Key, Value> _secondKeyDictionary = new Dictionary<Key, Value>();

    /// <summary>
    /// Counts entries, not distinct values; a value added once counts once.
    /// </summary>
    public int Count => _firstKeyDictionary.Count + _secondKeyDictionary.Count;

    public bool TryGetValue(Key key, out Value value)
    {
        if (key == null)
        {
            value = default(Value);
            return false;
        }

        // When the key is present in both maps, the first map's value wins.
        return _firstKeyDictionary.TryGetValue(key, out value) || _secondKeyDictionary.TryGetValue(key, out value);
    }

    public void Add(Key firstKey, Key secondKey, Value value)
    {
        // Both keys null: nothing is stored. A duplicate key throws ArgumentException from
        // Dictionary.Add.
        if (firstKey != null)
            _firstKeyDictionary.Add(firstKey, value);
        else if (secondKey != null) _secondKeyDictionary.Add(secondKey, value);
    }
}
