/*
 * Builds a triangle mesh approximating a sphere centred on the origin. It starts from a 12-vertex,
 * 20-face icosahedron, splits every triangle into four for each level of depth, then scales every
 * vertex to the requested radius. Vertices live in mVertices and faces in mIndexTriangles as index
 * triples into that list, and the constructor fills both. The constructor's call order matters,
 * because the midpoints made by subdivision lie inside the sphere until the final push outward.
 * After depth d there are 20 × 4^d triangles, e.g. 320 at depth 2.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SollaRio
{
    class Geosphere
    {
        /// <summary>
        /// Corner positions. Subdivision appends to this list, and PushVerticesOutToRadius replaces
        /// it with a new list.
        /// </summary>
        public List<Vector3> mVertices = new List<Vector3>();
        /// <summary>
        /// Faces as index triples into mVertices. Each subdivision level swaps in a list four times
        /// as long.
        /// </summary>
        public List<IndexTriangle> mIndexTriangles = new List<IndexTriangle>();

        /// <summary>
        /// One face, given by three indices into mVertices rather than by positions.
        /// </summary>
        public struct IndexTriangle
        {
            public int a, b, c;

            public IndexTriangle(int a, int b, int c)
            {
                this.a = a;
                this.b = b;
                this.c = c;
            }
        }

        public Geosphere(float radius, Vector3 position, int depth)
        {
            GenerateIcosohedron();
            SubdivideToDepth(depth);
            // This runs last because subdivision averages corners, so new midpoints sit nearer the
            // centre than the original vertices do.
            PushVerticesOutToRadius(radius);
        }

        private void PushVerticesOutToRadius(float radius)
        {
            List<Vector3> newVertices = new List<Vector3>();
            float denom;
            foreach(Vector3 vertex in mVertices)
            {
                // denom is the vertex's distance from the origin. Multiplying each component by
                // radius / denom keeps the direction and sets the length to radius, e.g. (0, 0.5,
                // 0) with radius 2 becomes (0, 2, 0).
                denom = (float)System.Math.Sqrt(vertex.X * vertex.X + vertex.Y * vertex.Y + vertex.Z * vertex.Z);
                newVertices.Add(new Vector3(vertex.X * (radius / denom), vertex.Y * (radius / denom), vertex.Z * (radius / denom)));
            }
            mVertices = newVertices;
        }

        private void SubdivideToDepth(int depth)
        {
            for (int i = 0; i < depth; i++)
            {
                List<IndexTriangle> newTriangles = new List<IndexTriangle>();
                Vector3 p0, p1, p2;
                IndexTriangle it;
                foreach (IndexTriangle triangle in mIndexTriangles)
                {
                    // Midpoints of edges ab, bc and ca, in that order.
                    p0 = Vector3.Lerp(mVertices[triangle.a], mVertices[triangle.b], 0.5f);
                    p1 = Vector3.Lerp(mVertices[triangle.b], mVertices[triangle.c], 0.5f);
                    p2 = Vector3.Lerp(mVertices[triangle.c], mVertices[triangle.a], 0.5f);

                    // Three vertices are appended per triangle per level, even when a neighbour
                    // already added an equal midpoint. IndexOf below returns the first equal
                    // vertex in the list, so the index used may belong to an earlier copy.
                    mVertices.Add(p0);
                    mVertices.Add(p1);
                    mVertices.Add(p2);

                    // The corner triangle at a reuses the original struct with b and c replaced.
                    // The next two triangles are the corners at b and c, and the fourth joins the
                    // three midpoints.
                    it = triangle;
                    it.b = mVertices.IndexOf(p0);
                    it.c = mVertices.IndexOf(p2);
                    newTriangles.Add(it);
                    newTriangles.Add(new IndexTriangle(mVertices.IndexOf(p0), triangle.b, mVertices.IndexOf(p1)));
                    newTriangles.Add(new IndexTriangle(mVertices.IndexOf(p1), triangle.c, mVertices.IndexOf(p2)));
                    newTriangles.Add(new IndexTriangle(mVertices.IndexOf(p0), mVertices.IndexOf(p1), mVertices.IndexOf(p2)));
                }
                // The list is replaced only after the whole level, since the loop enumerates the
                // old one.
                mIndexTriangles = newTriangles;
            }
        }

        private void GenerateIcosohedron()
        {
            // angle is 36 degrees, half a pentagon's central angle, so chord is the edge of a
            // pentagon of circumradius 1, about 1.176.
            float tau = (float)System.Math.PI * 2.0f;
            double angle = (tau / 5.0) / 2.0;
            float cosAngle = (float)System.Math.Cos(angle), chord = 2.0f * (float)System.Math.Sin(angle), unit = 1.0f;
            float cosHalf = (float)System.Math.Cos(angle / 2.0), sinHalf = (float)System.Math.Sin(angle / 2.0);
            float capHeight = (float)System.Math.Sqrt(chord * chord - unit), span = (float)System.Math.Sqrt(((cosAngle + unit) * (cosAngle + unit)) - (cosAngle * cosAngle));
            // For these inputs capHeight is about 0.618 and span about 1.618, giving ringY 0.5 and
            // poleY about 1.118. Every ring vertex, at distance 1 from the Y axis, then lies √(1 +
            // 0.25) ≈ 1.118 from the origin, the same as the poles.
            float ringY = 0.5f * (span - capHeight), poleY = ringY + capHeight;
            float ringRadius = unit, edge = chord, ringDepth = cosAngle;

            // Vertex 0 is the top pole and 1–5 the upper ring. Vertices 6–10 are the upper ring
            // mirrored through the origin, and 11 is the bottom pole.
            mVertices.Add(new Vector3(0, poleY, 0));
            mVertices.Add(new Vector3(0, ringY, ringRadius));
            mVertices.Add(new Vector3(cosHalf, ringY, sinHalf));
            mVertices.Add(new Vector3(0.5f * edge, ringY, -ringDepth));
            mVertices.Add(new Vector3(-0.5f * edge, ringY, -ringDepth));
            mVertices.Add(new Vector3(-cosHalf, ringY, sinHalf));
            mVertices.Add(new Vector3(0, -ringY, -ringRadius));
            mVertices.Add(new Vector3(-cosHalf, -ringY, -sinHalf));
            mVertices.Add(new Vector3(-0.5f * edge, -ringY, ringDepth));
            mVertices.Add(new Vector3(0.5f * edge, -ringY, ringDepth));
            mVertices.Add(new Vector3(cosHalf, -ringY, -sinHalf));
            mVertices.Add(new Vector3(0, -poleY, 0));

            // Five faces around the top pole.
            mIndexTriangles.Add(new IndexTriangle(0, 1, 2));
            mIndexTriangles.Add(new IndexTriangle(0, 2, 3));
            mIndexTriangles.Add(new IndexTriangle(0, 3, 4));
            mIndexTriangles.Add(new IndexTriangle(0, 4, 5));
            mIndexTriangles.Add(new IndexTriangle(0, 5, 1));

            // Ten faces alternating between the two rings to form the middle band.
            mIndexTriangles.Add(new IndexTriangle(1, 8, 9));
            mIndexTriangles.Add(new IndexTriangle(9, 2, 1));
            mIndexTriangles.Add(new IndexTriangle(2, 9, 10));
            mIndexTriangles.Add(new IndexTriangle(10, 3, 2));
            mIndexTriangles.Add(new IndexTriangle(3, 10, 6));
            mIndexTriangles.Add(new IndexTriangle(6, 4, 3));
            mIndexTriangles.Add(new IndexTriangle(4, 6, 7));
            mIndexTriangles.Add(new IndexTriangle(7, 5, 4));
            mIndexTriangles.Add(new IndexTriangle(5, 7, 8));
            mIndexTriangles.Add(new IndexTriangle(8, 1, 5));

            // Five faces around the bottom pole, giving 20 in all.
            mIndexTriangles.Add(new IndexTriangle(11, 6, 10));
            mIndexTriangles.Add(new IndexTriangle(11, 10, 9));
            mIndexTriangles.Add(new IndexTriangle(11, 9, 8));
            mIndexTriangles.Add(new IndexTriangle(11, 8, 7));
            mIndexTriangles.Add(new IndexTriangle(11, 7, 6));


        }
    }
}
