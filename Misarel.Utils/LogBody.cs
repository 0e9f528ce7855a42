/*
 * Carries one log entry's text, event log entry type, level and code, all settable and with no
 * checks.
 */
namespace Misarel.Utils
{
    using System.Diagnostics;

    /// <summary>
    /// Запись лога, передаваемая подписчикам LogHelper.WritingLog
    /// </summary>
    public class LogBody
    {
        public string Message { get; set; }
        public EventLogEntryType LogEntryType { get; set; }
        public LogLevel LogLevel { get; set; }
        public LogCode Code { get; set; }
    }
}
