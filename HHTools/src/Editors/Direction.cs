/*
 * Defines three direction choices: up, down, or all.
 */
namespace HHTools.Editors
{
    public enum Direction
    {
        UP,
        DOWN,
        ALL
    }
}
