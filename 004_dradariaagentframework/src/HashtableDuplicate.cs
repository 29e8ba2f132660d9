/*
 * Keeps key/value pairs in a plain list in insertion order, so unlike a Dictionary the same key
 * may be stored many times. Every lookup scans the whole list and matches keys with the stored
 * key's Equals, so cost grows with Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class HashtableDuplicate
{
    private List<KeyValuePair<object, object>> hashtable;

    public HashtableDuplicate()
    {
        hashtable = new List<KeyValuePair<object, object>>();
    }

    public void Add(object key, object value)
    {
        hashtable.Add(new KeyValuePair<object, object>(key, value));
    }

    public void Clear()
    {
        hashtable.Clear();
    }

    public bool Contains(object key)
    {
        return ContainsKey(key);
    }

    public bool ContainsKey(object key)
    {
        foreach (KeyValuePair<object, object> h in hashtable)
        {
            // Equals is called on the stored key, so a null key stored in the list makes this
            // throw once the scan reaches it.
            if (h.Key.Equals(key))
            {
                return true;
            }
        }
        return false;
    }

    public bool ContainsValue(object value)
    {
        foreach (KeyValuePair<object, object> h in hashtable)
        {
            if (h.Value.Equals(value))
            {
                return true;
            }
        }
        return false;
    }

    public int Count
    {
        get { return hashtable.Count; }
    }

    /// <summary>
    /// Collects every value stored under the key in insertion order: after Add(a,1) and Add(a,2) it
    /// returns [1,2]. An unknown key gives an empty array, not null.
    /// </summary>
    public object[] Get(object key)
    {
        List<object> results = new List<object>();
        foreach (KeyValuePair<object, object> h in hashtable)
        {
            if (h.Key.Equals(key))
            {
                results.Add(h.Value);
            }
        }
        return results.ToArray();
    }

    /// <summary>
    /// Overwrites every entry with a matching key, not just the first. With two entries under a,
    /// Set(a,3) makes both values 3. It appends only when nothing matched.
    /// </summary>
    public void Set(object key, object value)
    {
        bool set = false;
        for (int x = 0; x < hashtable.Count; x++)
        {
            if (hashtable[x].Key.Equals(key))
            {
                hashtable[x] = new KeyValuePair<object, object>(key, value);
                set = true;
            }
        }
        if (!set)
        {
            Add(key, value);
        }
    }
    
    public void Remove(object key)
    {
        //lets go from the bottom up, that way we don't need to fiddle with indexes
        for (int x = hashtable.Count - 1; x >= 0; x--)
        {
            if (hashtable[x].Key.Equals(key))
            {
                hashtable.RemoveAt(x);
            }
        }
    }

    public object[] GetAll()
    {
        List<object> results = new List<object>();
        foreach (KeyValuePair<object, object> h in hashtable)
        {
            results.Add(h.Value);
        }
        return results.ToArray();
    }
}
