/// <summary>
/// Severity of a log message, lowest first.
/// </summary>
public enum ErrorLevel
{
    trace,
    debug,
    info,
    warning,
    error,
    exception
}
