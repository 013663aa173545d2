using System;
using System.Collections.Generic;

namespace Discovery
{
    /// <summary>
    /// Fixed-growth pool of reusable T instances; Free puts one back for a later Get, and Active
    /// marks which array entries are in use.
    /// </summary>
    public class CachedInstanceManager<T> where T : ICachedInstance, new()
    {
        Queue<T> mFreeInstances;
        public T[] InstanceArray { get { return mInstanceArray; } }
        T[] mInstanceArray;
        int mReallocationCount;
        public int ReallocationCount { get { return mReallocationCount; } }
        public int FreeInstances { get { return mFreeInstances.Count; } }
        int mActiveCount;
        public int ActiveCount { get { return mActiveCount; } }

        /// <summary>
        /// initialize cachedinstance heap
        /// </summary>
        /// <param name="initialInstances">the inital number of free, available instances</param>
        public CachedInstanceManager(int initialInstances)
        {
            mFreeInstances = new Queue<T>(initialInstances);
            mInstanceArray = new T[initialInstances];
            for (int i = 0; i < initialInstances; i++)
            {
                // Reference types have a null default, so a new instance is created; value types
                // would use their default.
                mInstanceArray[i] = default(T) != null ? default(T) : Activator.CreateInstance<T>();
                // Free decrements the count for each prefill, so it is reset to zero after the
                // loop.
                this.Free(mInstanceArray[i]);
            }
            mActiveCount = 0;
        }

        /// <summary>
        /// Gets a pre-allocation object of type T; make sure you call Free(..) when you are done!
        /// just like new MyObject(), except you get Cached Objects that don't stress the heap
        /// </summary>
        /// <returns>a pre-allocated instance of any object implementing ICachedInstance</returns>
        public T Get()
        {
            if (mFreeInstances.Count == 0)
                ReAllocate();
            // Dequeue order reuses the oldest freed instance first.
            T currObj = mFreeInstances.Dequeue();
            // Active is set before Reset, so Reset sees the instance as active.
            currObj.Active = true;
            currObj.Reset();
            mActiveCount++;
            return currObj;
        }

        /// <summary>
        /// CALL THIS!! Dispose
        /// Frees a cached instance of data of type T, so that T instance can be reused
        /// </summary>
        /// <param name="releasedInstance">an instance of T] acquired via Get();</param>
        public void Free(T releasedInstance)
        {
            // No check stops an instance being freed twice, which would queue it twice and drive
            // the count too low.
            releasedInstance.Active = false;
            mFreeInstances.Enqueue(releasedInstance);
            mActiveCount--;
        }

        /// <summary>
        /// resets the cache *ids* ie the indicies of memory in queue, and allows the memory in queue to 
        /// be reused
        /// </summary>
        public void FreeAll()
        {
            T[] tmp = this.InstanceArray;
            for(int i = 0; i < tmp.Length; i++)
            {
                if (tmp[i].Active == true)
                {
                    T instance = tmp[i];
                    Free(instance);
                }
            }
        }

        public List<T> ActiveList
        {
            get
            {
                List<T> ret = new List<T>();
                T[] tmp = this.InstanceArray;
                for(int i = 0; i < tmp.Length; i++)
                {
                    if (tmp[i].Active == true)
                    {
                        T instance = tmp[i];
                        ret.Add(instance);
                    }
                }
                return ret;
            }
        }


        #region Private Helpers
        private void ReAllocate()
        {
            int oldSize = mInstanceArray.Length;
            // Grows by 10 percent, e.g. 100 becomes 110; for sizes under 10 the truncation gives
            // no growth, so one slot is added instead.
            int newSize = (int)(1.1f * oldSize); // make it 10% larger
            if (newSize <= oldSize)
                newSize = oldSize + 1;
            T[] newArray = new T[newSize];

            Array.Copy(mInstanceArray, newArray, oldSize);

            mInstanceArray = newArray;
            for (int i = oldSize; i < newSize; i++)
            {
                mInstanceArray[i] = default(T) != null ? default(T) : Activator.CreateInstance<T>();
                // Each Free lowers the active count, so it is raised again to keep the count of
                // handed-out instances unchanged.
                this.Free(mInstanceArray[i]);
                mActiveCount++;
            }
            mReallocationCount++;
        }
        #endregion
    }
}
