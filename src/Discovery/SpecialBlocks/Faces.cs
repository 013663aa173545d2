/*
 * Six face names, Top through Back, taking the default values 0 to 5.
 */
namespace Discovery.SpecialBlocks
{
    public enum Faces
    {
        Top,
        Bottom,
        Left,
        Right,
        Front,
        Back,
    }
}
