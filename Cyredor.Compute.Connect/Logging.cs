using System.Runtime.CompilerServices;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Cyredor.Compute.Connect
{
    public static class Logging
    {
        /// <summary>
        /// The guard is not thread-safe, but the module initializer runs once in any case.
        /// </summary>
        private static bool _initialised = false;
        /// <summary>
        /// Public, so callers can raise or lower the level at runtime without rebuilding the
        /// logger.
        /// </summary>
        public static LoggingLevelSwitch LevelSwitch = new(LogEventLevel.Information);

        /// <summary>
        /// ModuleInitializer runs this on first use of the assembly, before any logging call.
        /// </summary>
        [ModuleInitializer]
        public static void Initialise()
        {
            if (_initialised)
            {
                return;
            }

            // Sets default minimum log level to Verbose
            LevelSwitch.MinimumLevel = LogEventLevel.Verbose;

            // Sets minimum log level to Error, logs below Error to the void
            LevelSwitch.MinimumLevel = LogEventLevel.Error;

            // log at the AppData/Local path: C:\Users\xxx\AppData\Local\Cyredor\Compute\Logs\ConnectDotnet\Log-.txt
            var appDataLocalPath = Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData
            );
            // The "-" in the file name is where Serilog inserts the date for daily rolling, e.g.
            // log-20240101.txt.
            var appDataLocalLogsPath = Path.Combine(
                appDataLocalPath,
                "Cyredor",
                "Compute",
                "Logs",
                "ConnectDotnet",
                "log-.txt"
            );

            // this configuration handles the control of the log level
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(LevelSwitch)
                .WriteTo.File(
                    appDataLocalLogsPath,
                    rollingInterval: RollingInterval.Day
                ) // this will use the default log format automatically unless it's set to a diff default
                .CreateLogger();

            _initialised = true;
        }
    }
}
