/*
 * Builds the process-wide Serilog logger once and exposes it through Logger. It logs to the
 * console, to Sentry, and to a daily rolling file under local application data in a subfolder for
 * each client application. If that setup throws, it falls back to a file-only logger and records
 * the Sentry error there.
 */
using Sentry.Serilog;
using Serilog;
using Serilog.Events;

namespace Cyredor.Compute.DesktopUtils;

public static class Logging
{
    public static ILogger Logger;
    private static bool _initialised = false;

    public static void Initialise(ClientApplication clientApplication, LogEventLevel level = LogEventLevel.Verbose)
    {
        // Only the first call configures anything; later calls return at once, even with a
        // different application or level.
        if (_initialised)
        {
            return;
        }

        string subDirectory;
        switch (clientApplication)
        {
            case ClientApplication.Dynamo:
                {
                    subDirectory = "Dynamo";
                    break;
                }

            case ClientApplication.Grasshoppper:
                {
                    subDirectory = "Grasshopper";
                    break;
                }

            case ClientApplication.Excel:
                {
                    subDirectory = "Excel";
                    break;
                }

            case ClientApplication.Updater:
                {
                    subDirectory = "Updater";
                    break;
                }

            default:
                {
                    subDirectory = "General";
                    break;
                }
        }

        string logFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // With the daily interval, Serilog inserts the date before the extension of log-.txt,
        // giving one file per day.
        logFolder = Path.Combine(logFolder, "Cyredor", "Compute", "Logs", subDirectory, "log-.txt");
        try
        {
            // Each file is capped at 1024*1024*1024 bytes, which is 1 GiB, and at most 31 files
            // are kept.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(level)
                .WriteTo.Console(outputTemplate: ("[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}"))
                .WriteTo.File(logFolder, fileSizeLimitBytes: 1024 * 1024 * 1024, rollingInterval: RollingInterval.Day, retainedFileCountLimit: 31)
                .WriteTo.Sentry(o =>
                {
                    // Debug and higher are stored as breadcrumbs (default is Information)
                    o.MinimumBreadcrumbLevel = LogEventLevel.Debug;
                    // Error and higher is sent as event
                    o.MinimumEventLevel = LogEventLevel.Error;
                    o.Dsn = "<SENTRY_DSN>";
                    o.AttachStacktrace = true;
                    o.SendDefaultPii = true;
                })
                .CreateLogger();
        }
        catch (Exception ae)
        {
            try
            {
                // This logger sets no minimum level, so Serilog's default of Information applies
                // and the requested level is ignored. If this also fails, Log.Logger stays as it
                // was and is still published below.
                Log.Logger = new LoggerConfiguration()
                    .WriteTo.File(logFolder, fileSizeLimitBytes: 1024 * 1024 * 1024, rollingInterval: RollingInterval.Day, retainedFileCountLimit: 31)
                    .CreateLogger();
                Log.Error("sentry init error: " + ae?.ToString());
            }
            catch (Exception e2)
            {
            }
        }

        Logger = Log.Logger;
        _initialised = true;
    }
}
