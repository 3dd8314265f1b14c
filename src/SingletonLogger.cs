namespace DHI.Discharge.Engine
{
    /// <summary>
    /// Process-wide log hub: every message fans out to all attached observers through one event, so
    /// file and console output stay in step.
    /// </summary>
    public sealed class SingletonLogger
    {
        public delegate void LogEventHandler(object sender, LogEventArgs e);

        public event LogEventHandler Log;

        /// <summary>
        /// Thread safe Singleton initialization
        /// </summary>
        private static readonly SingletonLogger instance = new SingletonLogger();

        /// <summary>
        /// Private so the static field stays the only instance.
        /// </summary>
        private SingletonLogger()
        {}

        public static SingletonLogger Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Attach an observer
        /// </summary>
        /// <param name="observer"></param>
        public void Attach(ILog observer)
        {
            // Attaching the same observer twice makes it receive every message twice; Detach
            // removes one subscription per call.
            Log += observer.Log;
        }

        /// <summary>
        /// Detach an observer
        /// </summary>
        /// <param name="observer"></param>
        public void Detach(ILog observer)
        {
            Log -= observer.Log;
        }

        /// <summary>
        /// Invokes the Log event if any observer is attached.
        /// </summary>
        public void OnLog(LogEventArgs e)
        {
            // With no observer attached, messages are dropped without error.
            if (Log != null)
            {
                Log(this, e);
            }
        }

        /// <summary>
        /// Log error message
        /// </summary>
        /// <param name="message"></param>
        public void Error(string message)
        {
            OnLog(new LogEventArgs(LogSevertiy.Error, message));
        }

        /// <summary>
        /// Log warning message
        /// </summary>
        /// <param name="message"></param>
        public void Warning(string message)
        {
            OnLog(new LogEventArgs(LogSevertiy.Warning, message));
        }

        /// <summary>
        /// Log Info message
        /// </summary>
        /// <param name="message"></param>
        public void Info(string message)
        {
            OnLog(new LogEventArgs(LogSevertiy.Info, message));
        }
    }
}
