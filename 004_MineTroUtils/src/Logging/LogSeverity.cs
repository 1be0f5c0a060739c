namespace MineTro.Utils.Logging
{
    /// <summary>
    /// How important a log message is; values grow with importance, so a message passes a
    /// threshold when its severity is at least the threshold. Several names share a value.
    /// </summary>
    public enum LogSeverity
    {
        Debug = 1,
        debug = Debug,
        Info = 2,
        O2_Info = Info,
        O3_Status = 3,
        Warning = 4,
        O4_Warning = Warning,
        Error = 5,
        O5_Error = Error,
        error = Error,
        Critical = 6
    }
}
