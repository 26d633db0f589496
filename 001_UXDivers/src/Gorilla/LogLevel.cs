
/*
 * Public three-level log severity: Error, Info, Verbose, with no Warn level.
 */
namespace UXDivers.Gorilla
{
    public enum LogLevel
    {
        Error,
        Info,
        Verbose,
    }

}
