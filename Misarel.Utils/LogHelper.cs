/*
 * Writes messages and exceptions to the Windows event log through extension methods. Each call
 * first raises WritingLog with the message details. Then, only if Source is set and the message
 * level reaches Level, the write is queued on a background thread. Writes are serialized by one
 * lock, create the event source if it is missing, and use the given EventLog or a temporary one
 * that is disposed afterwards.
 */
namespace Misarel.Utils
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Хэлпер для логгинга в библиотеке
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Событие пре записи лога
        /// </summary>
        public static event EventHandler<ObjectEventArgs<LogBody>> WritingLog;

        /// <summary>
        /// Источник для лога
        /// </summary>
        public static string Source { get; set; }

        /// <summary>
        /// Уровень логгинга
        /// </summary>
        public static LogLevel Level { get; set; }

        /// <summary>
        /// Объект для залочки
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// добавляет исключение в лог
        /// </summary>
        public static void AddLog(this EventLog log, Exception ex, LogCode code)
        {
            if (ex.IsNull())
                return;

            log.AddLog(ex.ToString(), code, EventLogEntryType.Error, LogLevel.Normal);
        }

        /// <summary>
        /// добавляет исключение в лог
        /// </summary>
        public static void AddLog(this EventLog log, string msg, LogCode code, EventLogEntryType type = EventLogEntryType.Information, LogLevel level = LogLevel.Normal)
        {
            // Subscribers see every message, including those that the Source and Level checks then
            // drop.
            WritingLog.Raise(null, new ObjectEventArgs<LogBody>()
            {
                Obj = new LogBody()
                {
                    Message = msg,
                    LogEntryType = type,
                    LogLevel = level,
                    Code = code
                }
            });

            if (Source.IsNullOrWhiteSpace()
                || Level > level)
                return;

            Action act = () =>
                {
                    lock (_lockObj)
                    {
                        // An empty log name registers the source under the Application log.
                        if (!EventLog.SourceExists(Source))
                            EventLog.CreateEventSource(Source, "");
                        // The lambda reassigns the captured log parameter, and only an instance
                        // created here is disposed.
                        var created = log.IsNull();
                        if (created) log = new EventLog();
                        try
                        {
                            log.Log = "";
                            log.Source = Source;
                            // The code becomes the event ID, and any write failure is swallowed.
                            log.WriteEntry(msg, type, (int)code);
                        }
                        catch { }
                        finally
                        {
                            if (created) log.Dispose();
                        }
                    }
                };
            // The call returns before the entry is written.
            act.StartAsync();
        }

        /// <summary>
        /// добавляет исключение в лог
        /// </summary>
        public static void AddLog(this Exception ex, LogCode code)
        {
            // A null log makes the background write use its own temporary EventLog.
            AddLog(null, ex, code);
        }
    }
}
