/*
 * Setting enums for a scroll picker: axis, curvature, layout, sizing, snapping and swipe results.
 */
namespace MagneticScrollView
{
    public enum Alignment
    {
        Horizontal = 0,
        Vertical = 1
    }

    public enum Curvature
    {
        /// <summary>
        /// Curvature and Sign use -1 and 1, so a value cast to int works directly as a multiplier.
        /// </summary>
        Convex = -1,
        Concave = 1
    }

    public enum LayoutMode
    {
        Circular = 0,
        Linear = 1
    }

    public enum ResizeMode
    {
        PresetSize = 0,
        FitToViewport = 1,
        Free = 2
    }

    public enum Sign
    {
        Positive = 1,
        Negative = -1
    }

    public enum SnapMode
    {
        Swipe = 0,
        SnapToNearest = 1,
        Both = 2,
        None = 3
    }

    public enum Swipe
    {
        Cancel = 0,
        Up = 1,
        Down = 2,
        Right = 3,
        Left = 4
    }
}
