using Cyredor.Compute.Local.Models;
#pragma warning disable CS8618

namespace Cyredor.Compute.Local.Proxy.Services;

/// <summary>
///     Handels setting up the nessessary needs of the server.
/// </summary>
/// <remarks>
///     Keep the methods safe and idempotent
/// </remarks>
public interface IServerHandler {
    /// <summary>
    ///     Checks if server already exists, returns server if so.
    ///     Else it adds and returns the added server.
    /// </summary>
    /// <param name="serverUrl">
    ///     The server url to either make or find
    /// </param>
    /// <returns>
    ///     The server entity for the specified URL
    /// </returns>
    public RemoteServer GetServer(string serverUrl);
}

public class ServerHandler : IServerHandler
{
    private readonly ComputeLocalContext _context;
    private static readonly object serverLock = new();

    public ServerHandler(ComputeLocalContext context)
    {
        _context = context;
    }

    public RemoteServer GetServer(string serverUrl)
    {
        if (!serverUrl.EndsWith("/"))
            serverUrl += "/";

        RemoteServer server;
        // This is checked once without the lock to avoid locking on the common path, then checked
        // again under the lock so two callers cannot both insert the same URL. The lock is static,
        // so it only covers callers in this process.
        if (_context.RemoteServers.Where(rs => rs.ServerUrl == serverUrl).Any())
            server = _context.RemoteServers
                .Where(rs => rs.ServerUrl == serverUrl)
                .First();
        else
            lock (serverLock)
            {
                if (_context.RemoteServers.Where(rs => rs.ServerUrl == serverUrl).Any())
                {
                    server = _context.RemoteServers
                        .Where(rs => rs.ServerUrl == serverUrl)
                        .First();
                }
                else
                {
                    // ServerId 0 lets the database assign the key on SaveChanges.
                    server = new RemoteServer
                    {
                        ServerId = 0,
                        ServerUrl = serverUrl
                    };
                    _context.RemoteServers.Add(server);
                    _context.SaveChanges();
                }
            }

        return server;
    }
}
