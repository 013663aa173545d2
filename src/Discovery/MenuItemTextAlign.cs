namespace Discovery
{
    /// <summary>
    /// The align values of Game1.DrawStringInternal.
    /// </summary>
    public static class MenuItemTextAlign
    {
        public const int Left = 0;
        public const int Center = 1;
        public const int Right = 2;
    }
}
