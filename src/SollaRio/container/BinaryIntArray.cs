using System;

namespace SollaRio.container
{
    /// <summary>
    /// Lets you search across keys( of ints) to retrieve values associated with keys.
    /// </summary>
    /// <typeparam name="T">The values</typeparam>
    public class BinaryIntArray<T> : BinaryArray<int, T> where T:new()
    {
        /// <summary>
        /// Same as the float version; keys 0 and 4 with key 1 give t 0.25.
        /// </summary>
        public void GetInterpolatorsByKey(int key, out T val0, out T val1, out float t)
        {
            int index = GetFloorIndex(key);
            int max = this.KeyArray.Length;
            int upindex = index + 1;
            
            if (upindex == max)
                upindex = max - 1;

            // An empty array gives index -1 and these reads throw.
            val0 = this.ValueArray[index];
            val1 = this.ValueArray[upindex];
            
            int keyval0 = KeyArray[index];
            int keyval1 = KeyArray[upindex];

            //time is always 0-1
            //to avoid div by 0
            if ((keyval0.CompareTo(keyval1)) == 0)
            {
                t = 1f;
                return;
            }

            // Cast before dividing so integer division does not truncate t to 0.
            t = (float)(key - keyval0) / (float)(keyval1 - keyval0);
        }
    }
}
