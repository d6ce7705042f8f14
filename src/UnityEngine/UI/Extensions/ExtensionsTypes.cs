/*
 * Option enums for UI extensions, covering autocomplete search strategy, gradient direction and
 * gradient space. IBoxSelectable exposes selected and preSelected flags and a transform.
 */
namespace UnityEngine.UI.Extensions
{
    public enum AutoCompleteSearchType
    {
        ArraySort = 0,
        Linq = 1
    }

    public enum GradientDir
    {
        Vertical = 0,
        Horizontal = 1,
        DiagonalLeftToRight = 2,
        DiagonalRightToLeft = 3
    }

    public enum GradientMode
    {
        Global = 0,
        Local = 1
    }

    public interface IBoxSelectable
    {
        bool selected { get; set; }

        bool preSelected { get; set; }

        Transform transform { get; }
    }
}
