/*
 * Message levels and a logging interface for reporting messages, status text and optional progress
 * percentages.
 */
namespace Cymetra.And.Packaging
{
    public enum MessageLevel
    {
        Info = 0,
        Warning = 1,
        Debug = 2,
        Error = 3
    }

    public interface ILogger
    {
        void Log(MessageLevel level, string message, params object[] args);
        void UpdateStatus(string text);
        void UpdateStatus(string text, int percentComplete, int percentCompleteOverall);
    }
}
