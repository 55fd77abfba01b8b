using System.Collections.Generic;
using UnityEngine;

namespace Selmelix.Sets
{
    /// <summary>
    /// Asset that holds the items currently registered with it, each at most once.
    /// </summary>
    public abstract class RuntimeSet<T> : ScriptableObject
    {
        public List<T> Items = new List<T>();

        public void Add(T item)
        {
            if (!Items.Contains(item))
                Items.Add(item);
        }

        public void Remove(T item)
        {
            Items.Remove(item);
        }
    }
}
