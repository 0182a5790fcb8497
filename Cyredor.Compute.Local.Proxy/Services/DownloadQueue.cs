/*
 * Keeps a database-backed first-in first-out queue of download requests, each a (calc id, server
 * URL) pair. Each entry is stamped with the clock when it is added. Get returns the oldest entry
 * without removing it, and Remove deletes that same oldest entry, so a consumer reads with Get and
 * then calls Remove. Every operation runs under one lock that all instances share, so callers in
 * this process never interleave their reads and writes.
 */
using Cyredor.Compute.Local.Models;
using Cyredor.Compute.Local.Proxy.Data;
using Microsoft.Extensions.Logging;
using System.Data;

namespace Cyredor.Compute.Local.Proxy.Services
{
    public class DownloadQueue : IDownloadQueue
    {
        private readonly ComputeLocalContext _context;
        private readonly ILogger<DownloadQueue> _logger;
        /// <summary>
        /// Static, so the lock covers every instance and every context those instances were given,
        /// not just this one.
        /// </summary>
        private static readonly object dbLock = new object();

        public DownloadQueue(ComputeLocalContext context, ILogger<DownloadQueue> logger)
        {
            _context = context;
            _logger = logger;
        }

        public void Add(int calcId, string serverUrl)
        {
            lock (dbLock)
            {
                try
                {
                    // Contains takes the same lock again. C# locks are reentrant on the owning
                    // thread, so this nested call does not block, and the check and insert run as
                    // one step that drops duplicate pairs.
                    if (!Contains(calcId, serverUrl))
                    {
                        // Time is local-clock ticks turned into milliseconds. Get and Remove order
                        // by it to find the oldest entry.
                        _context.DownloadQueue.Add(new Local.Models.DownloadQueue
                        {
                            CalcId = calcId,
                            ServerUrl = serverUrl,
                            Time = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond
                        });

                        _context.SaveChanges();
                    }

                } catch (Exception ex)
                {
                    // Errors are logged and swallowed, so a failed add never reaches the caller.
                    Print("error in DownloadQueue add: " + ex);
                    _logger.LogError("error in DownloadQueue add: " + ex);
                }
            }
        }

        public Local.Models.DownloadQueue Get()
        {
            lock (dbLock)
            {
                // First throws when the queue is empty, so check Count beforehand.
                var queuedObject = _context.DownloadQueue.OrderBy(dq => dq.Time).ToList().First();
                return queuedObject;
            }
        }

        public int Count()
        {
            lock (dbLock)
            {
                return _context.DownloadQueue.Count();
            }
        }

        public void Remove()
        {
            lock (dbLock)
            {
                // Picks the oldest entry by the same ordering as Get, and it also throws when the
                // queue is empty.
                var downloadItem = _context.DownloadQueue.OrderBy(dq => dq.Time).ToList().First();
                var _ = _context.DownloadQueue.Remove(downloadItem);

                _context.SaveChanges();
            }
        }

        public bool Contains(int calcId, string serverUrl)
        {
            lock (dbLock)
            {
                return _context.DownloadQueue.Any(x => x.CalcId == calcId && x.ServerUrl == serverUrl);
            }
        }

        private void Print(string msg)
        {
        }
    }
}
