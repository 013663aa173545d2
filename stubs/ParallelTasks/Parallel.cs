// Stand-in for the outside ParallelTasks library: only the Parallel.For that the terrain
// generators call, handing on to System.Threading.Tasks.Parallel.
using System;

namespace ParallelTasks
{
    public static class Parallel
    {
        public static void For(int fromInclusive, int toExclusive, Action<int> body)
        {
            System.Threading.Tasks.Parallel.For(fromInclusive, toExclusive, body);
        }
    }
}
