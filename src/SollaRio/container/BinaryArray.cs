using System;
using System.Collections.Generic;

namespace SollaRio.container
{
    /// <summary>
    /// Lets you search across keys to retrieve values associated with keys.
    /// </summary>
    /// <typeparam name="K">The keys; assumes that comparetos returns 1, 0, -1</typeparam>
    /// <typeparam name="T">The values</typeparam>
    public class BinaryArray<K, T> where K: IComparable
    {
        List<K> mKeyList;
        List<T> mValueList;

        K[] mKeyArray;
        T[] mValueArray;
        int mCurrIndex, mCurrSize;

        public K[] KeyArray { get { return mKeyArray; } }
        public T[] ValueArray { get { return mValueArray; } }

        public BinaryArray()
        {
            mKeyList = new List<K>();
            mValueList = new List<T>();
        }

        /// <summary>
        /// v. slow add-key function; inserts the key and its val in key order
        /// </summary>
        /// <param name="key">the key</param>
        /// <param name="val">the val to interpolate</param>
        public void Add(K key, T val)
        {
            // Scans for the first key greater than the new one, so equal keys keep insertion order
            // and each Add is linear.
            int ind = 0;
            foreach (K holder in mKeyList)
            {
                // Relies on CompareTo returning exactly 1; a comparer returning other positive
                // values would not stop here.
                if (holder.CompareTo(key) == 1)
                    break;
                ind++;
            }
            
            mKeyList.Insert(ind, key);
            mValueList.Insert(ind, val);
        }


        /// <summary>
        /// must call this to convert from ArrayList to Array; search much faster
        /// </summary>
        public void Build()
        {
            mKeyArray = mKeyList.ToArray();
            mValueArray = mValueList.ToArray();
            
            mCurrSize = mKeyArray.Length;
        }

        /// <summary>
        /// Returns the index of the greatest key not above the given key, the last index for keys
        /// past the end, or -1 when empty.
        /// </summary>
        public int GetFloorIndex(K key)
        {
            
            if (mCurrSize == 0)
                return -1;
            // Keys above the largest clamp to the last entry.
            if (key.CompareTo(mKeyArray[mCurrSize - 1]) >= 0)
                return mCurrSize - 1;

            mCurrIndex = mCurrSize / 2;
            int currTopInd = 0;
            int currBottomInd = mCurrSize - 1;

            // Narrows until the bounds are adjacent; a key below the first key also ends at index
            // 0.
            while (currBottomInd - currTopInd > 1)
            {
                // Like Add, this expects CompareTo to return exactly -1 or 1.
                if (key.CompareTo(mKeyArray[mCurrIndex]) == -1)
                {
                    currBottomInd = mCurrIndex;
                    mCurrIndex = currBottomInd - (currBottomInd - currTopInd) / 2;
                }
                else if (key.CompareTo(mKeyArray[mCurrIndex]) == 1)
                {
                    currTopInd = mCurrIndex;
                    mCurrIndex = currTopInd + (currBottomInd - currTopInd) / 2;
                }
                else
                {
                    return mCurrIndex;
                }
            }
            return currTopInd;
        }

        public T Search(K key)
        {
            int index = GetFloorIndex(key);
            if (index == -1)
                return default(T);
            return mValueArray[index];
        }
    }
}
