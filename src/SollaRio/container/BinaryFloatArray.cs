using System;

namespace SollaRio.container
{
    /// <summary>
    /// Lets you search across keys( of floats) to retrieve values associated with keys.
    /// </summary>
    /// <typeparam name="T">The values</typeparam>
    public class BinaryFloatArray<T> : BinaryArray<float, T> where T:new()
    {
        /// <summary>
        /// t is the 0-1 position of key between the floor key and the next key; keys 10 and 20 with
        /// key 15 give t 0.5.
        /// </summary>
        public void GetInterpolatorsByKey(float key, out T val0, out T val1, out float t)
        {
            int index = GetFloorIndex(key);
            int max = this.KeyArray.Length;
            int upindex = index + 1;

            // At the last key both values are the same entry and t comes out as 1.
            if (upindex == max)
                upindex = max - 1;
            val0 = this.ValueArray[index];
            val1 = this.ValueArray[upindex];

            float keyval0 = KeyArray[index];
            float keyval1 = KeyArray[upindex];

            //to avoid div by 0
            if ((keyval0.CompareTo(keyval1)) == 0)
            {
                t = 1f;
                return;
            }
            //time is always 0-1
            t = (key - keyval0) / (keyval1 - keyval0);
        }
    }
}
