/// <summary>
/// Names the single-instance mutex and the command-line requests SingleInstanceStarter answers.
/// </summary>
static class AppMsgs
{
    public const string MutexName = "LinkerSingleInstanceMutex";

    /// <summary>
    /// Request to start; with no running copy the launch exits at once.
    /// </summary>
    public const string RequestStart = "auto_start";

    /// <summary>
    /// Request that closes a running copy; RestoreTool passes it before it copies the restored
    /// files. Compared in lower case.
    /// </summary>
    public const string RequestClose = "auto_start_restore";
}
