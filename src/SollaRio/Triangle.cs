/*
 * Stores three corner points of an XNA Vector3 triangle; Vector3 is a struct, so each field holds
 * its own copy.
 */
using Microsoft.Xna.Framework;

namespace SollaRio
{
    /// <summary>
    /// Triangle in 3D
    /// </summary>
    public class Triangle
    {
        public Vector3 mA;
        public Vector3 mB;
        public Vector3 mC;

        public Triangle(Vector3 a, Vector3 b, Vector3 c)
        {
            mA = a;
            mB = b;
            mC = c;
        }
    }
}
