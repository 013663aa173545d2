namespace Discovery
{
    /// <summary>
    /// What CachedInstanceManager asks of the instances it pools.
    /// </summary>
    public interface ICachedInstance
    {
        bool Active { get; set; }
        void Reset();
    }
}
