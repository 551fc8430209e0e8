/*
 * Shape kinds; the int value leads a shape's saved data, as Text.Save shows.
 */
namespace InfiniteDoodle
{
    public enum ShapeType
    {
        Shape,
        Freedraw,
        Stamp,
        Text,
    }
}
