// Stands in for ThetaList.SimpleList<T> (BitSplash's list from Graph And Chart): a growable list
// whose backing array is public (RawArray), so elements can be changed in place, with a virtual
// Clear that ContourList overrides. Written from the callers in 004_Assets.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ThetaList
{
    public class SimpleList<T> : IList<T>
    {
        private T[] mArray = new T[4];
        private int mCount;

        /// <summary>
        /// The backing array; only the first Count elements are items.
        /// </summary>
        public T[] RawArray { get { return mArray; } }

        public int Count { get { return mCount; } }
        public bool IsReadOnly { get { return false; } }

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)mCount) throw new ArgumentOutOfRangeException("index");
                return mArray[index];
            }
            set
            {
                if ((uint)index >= (uint)mCount) throw new ArgumentOutOfRangeException("index");
                mArray[index] = value;
            }
        }

        private void EnsureCapacity(int size)
        {
            if (size > mArray.Length)
            {
                Array.Resize(ref mArray, Math.Max(size, mArray.Length * 2));
            }
        }

        public void Add(T item)
        {
            EnsureCapacity(mCount + 1);
            mArray[mCount++] = item;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public virtual void Clear()
        {
            Array.Clear(mArray, 0, mCount);
            mCount = 0;
        }

        public int IndexOf(T item)
        {
            return Array.IndexOf(mArray, item, 0, mCount);
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void Insert(int index, T item)
        {
            if ((uint)index > (uint)mCount) throw new ArgumentOutOfRangeException("index");
            EnsureCapacity(mCount + 1);
            Array.Copy(mArray, index, mArray, index + 1, mCount - index);
            mArray[index] = item;
            mCount++;
        }

        public void RemoveAt(int index)
        {
            if ((uint)index >= (uint)mCount) throw new ArgumentOutOfRangeException("index");
            mCount--;
            Array.Copy(mArray, index + 1, mArray, index, mCount - index);
            mArray[mCount] = default(T);
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Array.Copy(mArray, 0, array, arrayIndex, mCount);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < mCount; i++)
            {
                yield return mArray[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
