using System.Collections.Generic;
using UnityEngine;

namespace Darkmoor
{
    /// <summary>
    /// A list of items where every entry has the same chance to be drawn.
    /// </summary>
    public class RandomTable<T>
    {
        private List<T> _itemList = new List<T>();

        public void AddItem(T item)
        {
            _itemList.Add(item);
        }

        /// <summary>
        /// The table must hold at least one item.
        /// </summary>
        public T GetResult()
        {
            return _itemList[GetResultIndex()];
        }

        public T GetResult(int index)
        {
            return _itemList[index];
        }

        /// <summary>
        /// Random.Range with ints excludes its max, so this gives 0..count-1.
        /// </summary>
        public int GetResultIndex()
        {
            return Random.Range(0, _itemList.Count);
        }

        public int CountPossibilites()
        {
            return _itemList.Count;
        }
    }
}
