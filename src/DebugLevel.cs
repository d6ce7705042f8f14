/// <summary>
/// Logging verbosity levels, from None at 0 up to All at 3.
/// </summary>
public enum DebugLevel
{
    None = 0,
    ErrorsOnly = 1,
    WarningsAndErrors = 2,
    All = 3
}
