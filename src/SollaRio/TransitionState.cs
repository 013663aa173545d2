namespace SollaRio
{
    /// <summary>
    /// Steps of the screen fade that InputSimplifier runs: Transparent, FadeToBlack, BeforeBlack,
    /// Black, FadeToTransparent and back to Transparent.
    /// </summary>
    public enum TransitionState
    {
        Transparent,
        FadeToBlack,
        BeforeBlack,
        Black,
        FadeToTransparent,
    }
}
