using System;

namespace SollaRio
{
    /// <summary>
    /// Event arguments that carry a single value; the parameterless constructor leaves Value at its
    /// default.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; private set; }
        public EventArgs() : base() { }
        public EventArgs(T value) : this() { Value = value; }
    }
}
