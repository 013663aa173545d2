namespace SollaRio
{
    /// <summary>
    /// State of an input location (a mouse button or a touch): None until first used.
    /// </summary>
    public enum InputState
    {
        None,
        Pressed,
        Released,
        Moved,
        Holding,
    }
}
