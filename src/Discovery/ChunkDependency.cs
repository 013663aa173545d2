/*
 * Holds two small helpers: a float comparer that orders values by less-than, and a record that
 * ties a dependant chunk index to the chunk it depends on, with one of eight compass directions
 * between them.
 */
using System.Collections.Generic;
using Ionic.Zlib;
using Microsoft.Xna.Framework;
using SollaRio;
using SollaRio.container;
using ParallelTasks;

namespace Discovery
{
    class FloatComparer : IComparer<float>
    {
        public int Compare(float x, float y)
        {
            // Equal values fall to the else branch and compare as 1, so x is placed after y.
            if (x < y)
                return -1;
            else
                return 1;
        }
    }

    #region Dependency

    class ChunkDependency
    {
        public int DependencyChunkIndex, DependantChunkIndex;
        public enum Direction
        {
            North, NorthEast, East, SouthEast, South, SouthWest, West,NorthWest
        }
        public Direction DependencyDirection;
        
        public ChunkDependency(int dependencyChunkIndex, Direction dependencyDirection, int dependantChunkIndex)
        {
            DependencyChunkIndex = dependencyChunkIndex;
            DependantChunkIndex = dependantChunkIndex;
            DependencyDirection = dependencyDirection;
        }
    }
    #endregion

}
