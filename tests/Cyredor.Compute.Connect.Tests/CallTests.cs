/*
 * Tests Call and CallController against a Recorder, whose handler picks each reply's status and
 * body and which keeps every request it receives so the tests can check them afterwards. Each test
 * builds its connection with ConnectionTo. The tests cover three things: how a plain call turns
 * into a GET or a POST, what query string and body a single run sends, and how CallController
 * gathers queued calls into one batch request and hands each caller its own result.
 */
using Cyredor.Compute.Models;
using Newtonsoft.Json;
using Xunit;

namespace Cyredor.Compute.Connect.Tests;

public class CallTests
{
    /// <summary>
    /// The token task is already complete with "tok", so requests go out as "bearer tok" without
    /// signing in. RemoteServerAddress is set apart from ServerAddress so that the recorded Server
    /// value shows the remote address is the one passed along.
    /// </summary>
    private static Connection ConnectionTo(Recorder server) =>
        new Connection(ConfigMode.PROXY, Task.FromResult("tok")) { ServerAddress = server.Address, RemoteServerAddress = "https://remote.test/api/" };

    [Fact]
    public async Task GenericAsyncBuildsTheRequestAndThrowsWithTheBodyOnFailure()
    {
        // Any path containing "bad" gets 500 with the body "it broke"; every other request gets
        // 200 "ok".
        using var server = new Recorder(r => r.PathAndQuery.Contains("bad") ? (500, "it broke") : (200, "ok"));
        var connection = ConnectionTo(server);

        Assert.Equal("ok", await Call.GenericAsync(connection, "calcs/5"));
        // Passing a body turns the call into a POST; the call above without one is a GET.
        Assert.Equal("ok", await Call.GenericAsync(connection, "calcs/rawusage", "{\"a\":1}"));
        // A failing status comes back as a plain Exception, and its message carries the response
        // body.
        var e = await Assert.ThrowsAsync<Exception>(() => Call.GenericAsync(connection, "bad"));
        Assert.Contains("it broke", e.Message);

        // The relative path "calcs/5" arrives as "/api/calcs/5".
        Assert.Equal(("GET", "/api/calcs/5", "bearer tok", "https://remote.test/api/"),
            (server.Requests[0].Method, server.Requests[0].PathAndQuery, server.Requests[0].Auth, server.Requests[0].Server));
        Assert.Equal(("POST", "{\"a\":1}"), (server.Requests[1].Method, server.Requests[1].Body));
    }

    [Fact]
    public async Task ExecuteCalculationSendsTheRunsQuery()
    {
        using var server = new Recorder(r => (200, JsonConvert.SerializeObject(new CalcRecord { Output = "{}" })));
        var calc = new Calc { CalcId = 7, Inputs = new List<Input> { new Input { Name = "x", Type = "System.Double" } } };
        // This is one run, with isBatch false, ResultType.Full and x = 2.5.
        await Call.ExecuteCalculationAsync(ConnectionTo(server), calc, false, new Dictionary<string, object> { ["x"] = 2.5 }, Call.ResultType.Full);
        var request = server.Requests.Single();
        // StartsWith allows more query parts after these. The values show an empty jobNumber, the
        // bool written as "False", and the result type in lower case.
        Assert.StartsWith("/api/calcrecords?calcId=7&jobNumber=&isBatch=False&client=dramezo-connect-dotnet&resultType=full", request.PathAndQuery);
        // The exact text is pinned, including the space after the colon.
        Assert.Equal("{\"x\": 2.5}", request.Body);
    }

    [Fact]
    public async Task CallControllerBatchesQueuedCallsAndMatchesResultsInOrder()
    {
        // The handler reads the batch body as a list per input and doubles each x in order.
        // Results given to the wrong callers would show up as mismatched values.
        using var server = new Recorder(r =>
        {
            var xs = JsonConvert.DeserializeObject<Dictionary<string, List<double>>>(r.Body)!["x"];
            var outputs = xs.Select(x => new { DrameZoResultItems = new[] { new { Symbol = "y", Value = x * 2 } } });
            return (200, JsonConvert.SerializeObject(new CalcRecord { Output = JsonConvert.SerializeObject(outputs) }));
        });
        var calc = new Calc { CalcId = 3, Inputs = new List<Input> { new Input { Name = "x", Type = "System.Double" } } };
        using var controller = new CallController(new CallConfiguration(), ConnectionTo(server));

        // All three calls are queued before any of them is awaited, so the default configuration
        // can gather them into the single request asserted below.
        var calls = new[] { 1.0, 2.0, 3.0 }.Select(x => controller.ExecuteCalculation(new CallInput(calc, new Dictionary<string, object?> { ["x"] = x }))).ToList();
        var results = await Task.WhenAll(calls);

        var request = Assert.Single(server.Requests);
        Assert.Contains("isBatch=True", request.PathAndQuery);
        // Inputs 1, 2 and 3 give 2, 4 and 6, so each caller gets the result at its own position.
        Assert.Equal(new object[] { 2.0, 4.0, 6.0 }, results.Select(r => ((DotNetSdk.DrameZoResult)r.Result!).DrameZoResultItems[0].Value));
        // A CallInput with no value for the required x throws as it is built.
        Assert.Throws<Exception>(() => new CallInput(calc, new Dictionary<string, object?>()));

        // a full queue goes at once, without waiting for a quiet period
        var configuration = new CallConfiguration { LaunchDelayMs = 60000 };
        configuration.ResultTypeToBatchSize[Call.ResultType.Mini] = 2;
        using var eager = new CallController(configuration, ConnectionTo(server));
        var full = Task.WhenAll(new[] { 4.0, 5.0 }.Select(x => eager.ExecuteCalculation(new CallInput(calc, new Dictionary<string, object?> { ["x"] = x }))));
        // WhenAny returns whichever task ends first. Getting full back means both calls finished
        // within 10 seconds, far short of the 60-second launch delay.
        Assert.Same(full, await Task.WhenAny(full, Task.Delay(10000)));
    }
}
