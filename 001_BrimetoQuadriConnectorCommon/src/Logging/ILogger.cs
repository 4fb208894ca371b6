using System;

namespace Brimeto.Quadri.ConnectorCommon.Logging {
  public interface ILogger {
    /// <summary>
    /// The exception is optional and defaults to null.
    /// </summary>
    void Log(string message, LogEntryType level, Exception exception = null);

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
    /// The order of the values is not a severity order, because INFO comes last.
    /// </summary>
    DEBUG, WARN, ERROR, INFO
  }

  public delegate void LogEventDelegate(string message, LogEntryType level);
}
