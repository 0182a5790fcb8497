/*
 * Gives the Connect tests a data folder of their own and a loopback HTTP listener that answers
 * their requests. The folder path comes from StandIn.UseDataHome in a static initializer, and the
 * module initializer creates the folder before any test code runs. Recorder binds a free port,
 * then serves requests on a background task: it logs each request and writes back the status and
 * body that the caller's function returns.
 */
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Cyredor.Compute.Connect.Tests;

/// <summary>Points LocalApplicationData at a folder of the tests' own before Connect loads.</summary>
public static class TestEnv
{
    public static string DataHome = Cyredor.Compute.Tests.StandIn.UseDataHome("connect");

    [ModuleInitializer]
    public static void Init() => Directory.CreateDirectory(DataHome);
}

/// <summary>A loopback HTTP listener that records each request and answers with the given function.</summary>
public sealed class Recorder : IDisposable
{
    public record Request(string Method, string PathAndQuery, string Body, string? Auth, string? Server);
    public readonly List<Request> Requests = new();
    public readonly int Port;
    private readonly HttpListener _listener = new();

    public Recorder(Func<Request, (int status, string body)> answer)
    {
        // Starts at a random port from 41000 to 42999 and steps up by one until Start succeeds; a
        // failed bind clears the prefix so only one address is ever registered.
        for (Port = 41000 + Random.Shared.Next(2000); ; Port++)
        {
            try { _listener.Prefixes.Add($"http://127.0.0.1:{Port}/"); _listener.Start(); break; }
            catch (HttpListenerException) { _listener.Prefixes.Clear(); }
        }
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                var req = new Request(ctx.Request.HttpMethod, ctx.Request.Url!.PathAndQuery,
                    new StreamReader(ctx.Request.InputStream).ReadToEnd(),
                    ctx.Request.Headers["Authorization"], ctx.Request.Headers["dramezo-server"]);
                // Requests is public and filled from this background task, so appends are made
                // under its lock.
                lock (Requests) Requests.Add(req);
                var (status, body) = answer(req);
                ctx.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.OutputStream.Write(bytes);
                ctx.Response.Close();
            }
        });
    }

    public string Address => $"http://127.0.0.1:{Port}";

    public void Dispose() => _listener.Close();
}
