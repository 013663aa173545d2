using System;
using System.Collections.Generic;
namespace SollaRio.container {
	public class CachedInstanceManager<T> where T : ICachedInstance, new() {
		Queue<T>	mFreeInstances;
		T[]			mInstanceArray;
		int			mReallocationCount;


		public T[] InstanceArray {
			get { return mInstanceArray; }
		}

		public int ReallocationCount {
			get { return mReallocationCount; }
		}

		public int FreeInstances {
			get { return mFreeInstances.Count; }
		}

		// --------------------------------------------------------------------------------------------------------------
		public CachedInstanceManager(int initialInstances) {
			mFreeInstances = new Queue<T>(initialInstances);
			mInstanceArray = new T[initialInstances];
			for (int i = 0; i < initialInstances; i++) {
				mInstanceArray[i] = new T();
				this.Free(mInstanceArray[i]);
			}
		}

		public T Get() {
			// create more instances if we run out of free instances
			if (this.mFreeInstances.Count == 0) ReAllocate();

			// Reset runs after Active is set, so Reset sees the instance as active.
			T obj = mFreeInstances.Dequeue();
			obj.Active = true;
			obj.Reset();
			return obj;
		}

		/// <summary>
		/// Freeing the same instance twice queues it twice, and Get can then hand it out to two
		/// callers.
		/// </summary>
		public void Free(T releasedInstance) {
			releasedInstance.Active = false;
			mFreeInstances.Enqueue(releasedInstance);
		}

		// --------------------------------------------------------------------------------------------------------------
		void ReAllocate() {
			int currentSize = mInstanceArray.Length;
			// Doubling keeps growth amortised; Max covers a pool created with zero instances, e.g.
			// sizes go 0, 1, 2, 4.
			int newSize = Math.Max(currentSize * 2, 1);

			// make a new array to house the new instances
			T[] newInstances = new T[newSize];

			// copy the old array into the new
			Array.Copy(mInstanceArray, newInstances, currentSize);

			// The array holds every instance, active or free, so callers can iterate all of them
			// through InstanceArray.
			mInstanceArray = newInstances;

			// here we create new instances in the new part of the array
			// and add them to the free instances queue
			for (int i = currentSize; i < newSize; i++) {
				mInstanceArray[i] = new T();

				this.Free(mInstanceArray[i]);
			}
			mReallocationCount++;
		}
	}


}
