/*
 * Letter-case options for text: unchanged, upper or lower.
 */
namespace MivoNor.Localization
{
    public enum TextCase
    {
        Default = 0,
        Upper = 1,
        Lower = 2
    }
}
