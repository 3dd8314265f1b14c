namespace DHI.Discharge.Engine
{
  /// <summary>
  /// Provides event to subscribe to a logger.
  /// </summary>
  public interface ILog
  {
    /// <summary>
    /// Called with the source of the message and its details.
    /// </summary>
    void Log(object sender, LogEventArgs e);
  }

  /// <summary>
  /// Used internally to describe severity of log messages.
  /// </summary>
  public enum LogSevertiy
  {
    Debug,
    Info,
    Warning,
    Error
  }
  }
