// Stand-in for Malee's reorderable list (namespace Malee): ReorderableArray<T> is a list that Unity
// serializes as its field `array` (JSON: {"array": [...]}); [Reorderable] only changes how the
// editor draws it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Malee
{
    [Serializable]
    public class ReorderableArray<T> : IList<T>
    {
        [SerializeField] List<T> array = new List<T>();

        public T this[int index] { get => array[index]; set => array[index] = value; }
        public int Length => array.Count;
        public int Count => array.Count;
        public bool IsReadOnly => false;

        public void Add(T item) => array.Add(item);
        public void Insert(int index, T item) => array.Insert(index, item);
        public bool Remove(T item) => array.Remove(item);
        public void RemoveAt(int index) => array.RemoveAt(index);
        public void Clear() => array.Clear();
        public bool Contains(T item) => array.Contains(item);
        public int IndexOf(T item) => array.IndexOf(item);
        public void CopyTo(T[] target, int index) => array.CopyTo(target, index);
        public IEnumerator<T> GetEnumerator() => array.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => array.GetEnumerator();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : PropertyAttribute
    {
        public string elementNameProperty;
        public bool forceExpandable;

        public ReorderableAttribute() { }

        public ReorderableAttribute(string elementNameProperty)
        {
            this.elementNameProperty = elementNameProperty;
        }
    }
}

namespace Malee.List
{
    /// The game imports this namespace and uses nothing from it; a namespace is seen from another
    /// assembly only through a type in it.
    internal static class NamespaceMarker { }
}
