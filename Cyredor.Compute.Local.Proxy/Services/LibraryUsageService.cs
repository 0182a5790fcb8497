/*
 * A timer fires the first pass one minute after start and then one every hour. Each pass opens its
 * own scope to get a database context and reads every remote server. For each server it gathers
 * untransmitted usage rows from hours that have already ended, groups them by date, hour, calc and
 * job, and posts one count per group. The transmitted flag is saved only after each post succeeds,
 * so a failure leaves the remaining rows to be retried on a later pass.
 */
using Cyredor.Compute.Connect;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Data;
using Cyredor.Compute.Local.Proxy.Services.Factories;
using Cyredor.Compute.Local.Proxy.Services.Wrappers;
using Cyredor.Compute.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Cyredor.Compute.Local.Proxy.Services
{
    /// <summary>
    /// Periodically sends the library usage recorded in the local database to each remote server
    /// and marks the sent entries as transmitted.
    /// </summary>
    public class LibraryUsageService : IHostedService, IDisposable
    {
        private bool disposedValue;
        private int executionCount = 0;
        private readonly ILogger<LibraryUsageService> _logger;
        /// <summary>
        /// Null until StartAsync runs. StopAsync and Dispose both cope with a service that was
        /// never started.
        /// </summary>
        private Timer? _timer = null;
        /// <summary>
        /// Opens a fresh scope on every pass, so each pass resolves its own database context and
        /// releases it when the pass ends.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public LibraryUsageService(IServiceScopeFactory scopeFactory, ILogger<LibraryUsageService> logger)
        {
            _serviceScopeFactory = scopeFactory;
            _logger = logger;

        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Library usage service running.");
            // First pass after one minute, then every 60 minutes. The callback runs on a
            // thread-pool thread.
            _timer = new Timer(DoWork, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(60));
            return Task.CompletedTask;
        }

        private void SendUsage(RawUsage usage, Connection connection)
        {
            // UTC handling makes the serializer write DateTime values as UTC.
            var settings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc
            };

            var serialisedData = Newtonsoft.Json.JsonConvert.SerializeObject(usage, settings);

            // Blocks on the call; a failure throws, which skips the marking below and ends this
            // server's turn in the run.
            string result = Call.GenericAsync(connection, "calcs/rawusage", serialisedData, CallType.POST).Result;
        }

        private void DoWork(object? state)
        {
            try
            {

                DateTime now = DateTime.UtcNow;
                // Truncates to the start of the current hour, so 14:37 becomes 14:00. Rows from
                // the current, unfinished hour wait for a later pass.
                DateTime currentDateHour = now.Date.AddHours(now.Hour);

                // connect to db
                using (IServiceScope scope = _serviceScopeFactory.CreateScope())
                {
                    ComputeLocalContext context = scope.ServiceProvider.GetRequiredService<ComputeLocalContext>();
                    var servers = context.RemoteServers.ToList();

                    foreach (var server in servers)
                    {
                        // A server that fails is logged and the others are still sent.
                        try
                        {
                            // Ordered by DateUsed, so the groups below come out in time order,
                            // because GroupBy keeps the order in which keys first appear.
                            List<LocalLibraryUsage> usages = context.LocalLibraryUsage
                                .Where(x => x.ServerId == server.ServerId && x.DateUsed < currentDateHour && !x.Transmitted)
                                .OrderBy(x => x.DateUsed)
                                .ToList();

                            // transform it into the DTO
                            var groupUsageByCalc = usages.GroupBy(x => new
                            {
                                x.DateUsed.Date, x.DateUsed.Hour, x.CalcId, x.JobNumber
                            });

                            if (groupUsageByCalc.Any())
                            {
                                // create a connection
                                var connection = new Connection()
                                {
                                    RemoteServerAddress = server.ServerUrl, ServerAddress = server.ServerUrl
                                };
                                foreach (var groupItem in groupUsageByCalc)
                                {
                                    // The group's first row supplies the ids, ClientName and Date,
                                    // so Date carries that row's full timestamp rather than the
                                    // start of the hour.
                                    var useItem = groupItem.First();
                                    RawUsage rawUsage = new RawUsage
                                    {
                                        CalcId = useItem.CalcId,
                                        JobNumber = useItem.JobNumber,
                                        Date = useItem.DateUsed,
                                        Count = groupItem.Count(),
                                        ClientName = useItem.ClientName
                                    };

                                    // send the raw usage
                                    SendUsage(rawUsage, connection);
                                    // mark the entries as transmitted in the local db
                                    foreach (var item in groupItem)
                                    {
                                        item.Transmitted = true;
                                    }
                                    // Saved after each group, so a group that was posted stays
                                    // marked even if a later post in this pass throws.
                                    context.SaveChanges();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError($"error transmitting usage to {server.ServerUrl}\n" + ex);
                        }
                    }

                    _logger.LogInformation("Completed usage transmission");
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the per-server loop, so no exception escapes the
                // timer callback.
                _logger.LogError("error transmitting usage\n" + ex);
            }
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Timed Hosted Service is stopping.");

            // Stops further firings without disposing the timer. A pass that is already running
            // still finishes.
            _timer?.Change(Timeout.Infinite, 0);

            return Task.CompletedTask;
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _timer?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

    }
}
