/*
 * Starts the Sentry SDK for error reporting, with the current Windows user attached to the scope;
 * the handle kept in Logger is disposed by MainWindow's using block.
 */
using Cyredor.Compute.DesktopUtils;
using Sentry;
using Serilog;
using Serilog.Events;
using System;

namespace DorlaDor
{
    public static class Logging
    {
        private static string dsn = "<SENTRY_DSN>";
        public static IDisposable Logger;

        public static void Initialise()
        {
            // Configure Sentry to set the user in scope
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new SentryUser
                {
                    Username = Environment.UserName
                };
            });            

            // Initialize the Sentry SDK
            Logger = SentrySdk.Init(o =>
            {
                o.Dsn = dsn;
                o.Debug = true;
                // A sample rate of 1.0 traces every transaction.
                o.TracesSampleRate = 1.0;
            });
        }
    }
}
