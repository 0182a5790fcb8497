/*
 * Sets up Sentry error reporting for the process: Initialise sets the DSN and sampling rates, then
 * tags the scope with the OS user name.
 */
using Sentry;
using System;

namespace Cyredor.Compute.Dyn
{
    public static class Logging 
    {
        static string dsn = "https://00000000000000000000000000000000@sentry.example/0";

        static bool _initialised = false;

        private static readonly object _lock = new object();

        public static void Initialise()
        {
            if (_initialised) return;

            lock (_lock)
            {
                SentrySdk.Init(o =>
                {
                    o.Dsn = dsn;
                    // Sends about one in ten error events and one in ten traces.
                    o.SampleRate = .1f;
                    o.TracesSampleRate = .1;
                });

                // The user scope is configured after Init, on the hub that Init made.
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.User = new SentryUser()
                    {
                        Username = Environment.UserName,
                    };
                });

                // Set only after both steps succeed, so if Init throws the flag stays false and a
                // later call tries again.
                _initialised = true;
            }
        }
    }
}
