// Stand-in for the Sentry.Serilog package (not served): a Serilog sink that hands log events on to
// the served Sentry SDK, as breadcrumbs from MinimumBreadcrumbLevel and as events from
// MinimumEventLevel.
using Sentry;
using Sentry.Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;
        public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
    }

    internal class SentrySink(SentrySerilogOptions options) : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();
            if (logEvent.Level >= options.MinimumEventLevel)
            {
                if (logEvent.Exception != null) SentrySdk.CaptureException(logEvent.Exception);
                else SentrySdk.CaptureMessage(message, logEvent.Level >= LogEventLevel.Fatal ? SentryLevel.Fatal : SentryLevel.Error);
            }
            else if (logEvent.Level >= options.MinimumBreadcrumbLevel)
            {
                SentrySdk.AddBreadcrumb(message, level: logEvent.Level == LogEventLevel.Warning ? BreadcrumbLevel.Warning : BreadcrumbLevel.Info);
            }
        }
    }
}

namespace Serilog
{
    public static class SentrySinkExtensions
    {
        /// <summary>
        /// Starts the Sentry SDK with the options (an invalid DSN throws here) and adds the sink.
        /// </summary>
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration configuration, Action<SentrySerilogOptions> configure)
        {
            var options = new SentrySerilogOptions();
            configure(options);
            SentrySdk.Init(options);
            return configuration.Sink(new SentrySink(options));
        }
    }
}
