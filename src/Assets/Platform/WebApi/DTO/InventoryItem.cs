/*
 * Extends a countable item with a loosely typed data map. Values are written under string keys and
 * read back converted to the type the caller asks for.
 */
using System;
using System.Collections.Generic;

namespace Assets.Platform.WebApi.DTO
{
    public class InventoryItem : CountableItem
    {
        public Dictionary<string, object> Data { get; set; }

        public void SetDataValue<T>(string key, T value)
        {
            if (Data == null)
            {
                // The map is created on the first write, so a fresh item needs no setup before
                // SetDataValue.
                Data = new Dictionary<string, object>();
            }

            Data[key] = value;
        }

        public T GetDataValue<T>(string key)
        {
            object value;

            if (Data != null && Data.TryGetValue(key, out value))
            {
                // Convert.ChangeType throws when the stored value can't convert to T.
                return (T)Convert.ChangeType(value, typeof(T));
            }

            // A missing key or a null map gives default(T), such as 0 for int.
            return default(T);
        }
    }
}
