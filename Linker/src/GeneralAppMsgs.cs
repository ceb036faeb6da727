/// <summary>
/// General names of the application.
/// </summary>
static class GeneralAppMsgs
{
    /// <summary>
    /// Process name of the main program, its exe's name without extension.
    /// </summary>
    public const string ProcessName = "Linker";
}
