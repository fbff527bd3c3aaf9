using App;
using Serilog.Core;
using Serilog.Events;

namespace App.Checks
{
    /// <summary>
    /// Serilog sink that feeds warning, error and fatal events into the
    /// <see cref="UptimeReporter"/> counters.
    /// </summary>
    internal sealed class LogEventSink : ILogEventSink
    {
        /// <summary>
        /// Levels below Warning are ignored. Each of the three remaining levels feeds exactly one
        /// counter.
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
            switch (logEvent.Level)
            {
                case LogEventLevel.Warning:
                    UptimeReporter.Instance().RecordAttempt();
                    break;

                case LogEventLevel.Error:
                    UptimeReporter.Instance().RecordSuccess();
                    break;

                case LogEventLevel.Fatal:
                    UptimeReporter.Instance().RecordFailure();
                    break;
            }
        }
    }
}
