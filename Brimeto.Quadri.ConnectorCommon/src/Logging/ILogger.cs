using System;

namespace Brimeto.Quadri.ConnectorCommon.Logging {
  public interface ILogger {
    /// <summary>
    /// The level defaults to Info and the exception to null.
    /// </summary>
    void Log(string message, LogEntryType level = LogEntryType.Info, Exception exception = null);

    /// <summary>
    /// Subscribers receive only the message and level, never the exception.
    /// </summary>
    event LogEventDelegate EventLogged;
  }

  /// <summary>
  /// Log entry types
  /// Log will be handled with a certain behaviour depending on
  /// the log entry type
  /// </summary>
  public enum LogEntryType {
    /// <summary>
    /// The order of the values is not a severity order, because Info comes last.
    /// The other spellings are the same values as the nearest of these four.
    /// </summary>
    Debug, Warning, Error, Info,
    Information = Info, INFORMATION = Info, PositiveOutcome = Info, WARNING = Warning, Detail = Debug, TRACE = Debug
  }

  public delegate void LogEventDelegate(string message, LogEntryType level);
}
