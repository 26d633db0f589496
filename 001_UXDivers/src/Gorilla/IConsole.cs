namespace UXDivers.Gorilla
{
    /// <summary>
    /// The platform console that LogToConsole writes to: errors to the error stream, the rest to
    /// the normal output.
    /// </summary>
    public interface IConsole
    {
        void WriteLine(string message);

        void ErrorWriteLine(string message);
    }
}
