/// <summary>
/// Texts of the application windows.
/// </summary>
static class ApplicationMessages
{
    /// <summary>
    /// Title of the tray bar window; a second launch finds the running copy by it (FindWindowA).
    /// </summary>
    public const string ApplicationShortName = "LinkerTray";
}
