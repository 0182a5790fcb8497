/*
 * Runs Connect's calls end to end. Each test starts the server through Connect and then checks
 * library and calc listings, single and batch runs, file upload and download, PDF writing and
 * failures. The assertions rely on the server holding exactly one library, id 14, with versions
 * 1.1.0 and 1.0.0 and calcs named "Simply supported beam", "Self weight" and "Upper case file".
 * CalcNamed finds a calc by name in the first version that library 14 lists. Some tests change
 * process-wide state, the working folder, COMPUTE_CLIENTSECRET and Config.ClientId; only the last
 * two are put back, in finally blocks.
 */
using Cyredor.Compute.DotNetSdk;
using Cyredor.Compute.Models;
using Cyredor.Compute.Tests;
using Xunit;

namespace Cyredor.Compute.Connect.Tests;

/// <summary>Connect's jobs against the stand-in server, signed in with client credentials.</summary>
public class StandInTests
{
    private static Connection Connect()
    {
        StandIn.Start();
        // No token task is given here, unlike the "not-issued" connection in the failure test.
        // Whether this connection can sign in depends on COMPUTE_CLIENTSECRET, as that test shows
        // by setting a wrong value.
        return new Connection(ConfigMode.PROXY);
    }

    private static async Task<Calc> CalcNamed(Connection connection, string name)
    {
        // Single throws unless exactly one library has id 14. Only LibraryVersions[0] is searched,
        // and the listing test shows that it holds 1.1.0.
        var library = (await Call.GetLibrariesAsync(connection)).Single(l => l.LibraryId == 14);
        // io: true brings back each calc's Inputs, which the tests read.
        var calcs = await Call.GetCalcsAsync(connection, library.LibraryVersions[0].LibraryVersionId, io: true);
        return calcs.Single(c => c.Name == name);
    }

    [Fact]
    public async Task LibrariesAndTheirVersionsAreListed()
    {
        var connection = Connect();
        // The library listing holds one version, while GetLibrariesVersionsAsync below returns
        // both, newest first.
        var library = Assert.Single(await Call.GetLibrariesAsync(connection));
        Assert.Equal("1.1.0", Assert.Single(library.LibraryVersions).Version);
        Assert.Equal(library.Name, (await Call.GetLibraryAsync(connection, 14)).Name);
        var versions = await Call.GetLibrariesVersionsAsync(connection, 14, limit: 5, calcs: true);
        Assert.Equal(new[] { "1.1.0", "1.0.0" }, versions.Select(v => v.Version));
        // Looking up "1.0.0" by its string gives the same id as the second, older entry of that
        // list.
        var pinned = await Call.GetLibraryVersionByVersionStringAsync(connection, 14, "1.0.0", calcs: true);
        Assert.Equal(versions[1].LibraryVersionId, pinned.LibraryVersionId);
        Assert.Equal(pinned.Calcs.Count, (await Call.GetLibraryVersionAsync(connection, pinned.LibraryVersionId, calcs: true)).Calcs.Count);
        Assert.Equal("jane.doe@company.example", (await Call.GetUserAsync(connection, "jane.doe@company.example")).Username);
    }

    [Fact]
    public async Task CalcsAreFoundByIdVersionPersistentIdAndApi()
    {
        var connection = Connect();
        var moment = await CalcNamed(connection, "Simply supported beam");
        // Inputs come in declared order, and label is the optional one.
        Assert.Equal(new[] { "w", "L", "label" }, moment.Inputs.Select(i => i.Name));
        Assert.True(moment.Inputs[2].IsOptional);
        // An enum input lists its member names as its Values.
        Assert.Equal(new[] { "Steel", "Timber", "Concrete" }, (await CalcNamed(connection, "Self weight")).Inputs[0].Values);
        Assert.Equal(moment.Name, (await Call.GetCalcAsync(connection, moment.CalcId)).Name);
        var byPersistentId = await Call.GetCalcsByPersistentCalcIdAsync(connection, moment.PersistentCalcID, latest: false);
        // With latest: false every version of the persistent id comes back, newest first.
        Assert.Equal(new[] { "1.1.0", "1.0.0" }, byPersistentId.Select(c => c.Version));
        Assert.Equal(moment.CalcId, Assert.Single(await Call.GetCalcsByApiAsync(connection, moment.Api, limit: 1)).CalcId);
        Assert.Equal(2, (await Call.GetCalcVersionsAsync(connection, moment.CalcId)).Count);
    }

    [Fact]
    public async Task ACalcRunsSingleAndBatch()
    {
        var connection = Connect();
        var moment = await CalcNamed(connection, "Simply supported beam");
        // With w = 2 and L = 4, M = 2 x 4^2 / 8 = 4, and label falls back to "beam"; the report
        // shows "4 kNm".
        var single = await Call.ExecuteCalculationAsync(connection, moment, false, new Dictionary<string, object> { ["w"] = 2.0, ["L"] = 4.0 }, Call.ResultType.Full);
        var result = (DrameZoResult)Json.ParseResultJson(single.Output);
        Assert.Equal(new object[] { 4.0, "beam" }, result.DrameZoResultItems.Select(i => i.Value));
        Assert.Contains("4 kNm", result.DrameZoReport);

        // In a batch each input is a list, and item i of every list forms run i: (1, 2) gives 1 x
        // 4 / 8 = 0.5, and (3, 2) gives 3 x 4 / 8 = 1.5.
        var batch = await Call.ExecuteCalculationAsync(connection, persistentCalcId: moment.PersistentCalcID, batch: true,
            inputs: new Dictionary<string, object> { ["w"] = new List<object> { 1.0, 3.0 }, ["L"] = new List<object> { 2.0, 2.0 } });
        Assert.Equal(new object[] { 0.5, 1.5 }, batch.ParseOutput().Cast<DrameZoResult>().Select(r => r.DrameZoResultItems[0].Value));
        // This batch result carries no report, unlike the Full single run above.
        Assert.Null(((DrameZoResult)batch.ParseOutput()[0]).DrameZoReport);
    }

    [Fact]
    public async Task FileInputsAreUploadedAndFileOutputsDownloaded()
    {
        var connection = Connect();
        var upper = await CalcNamed(connection, "Upper case file");
        var path = Path.Combine(TestEnv.DataHome, "in.txt");
        // The file holds two lines, so the calc returns 2 (read as a long) and "AB\nCD".
        File.WriteAllText(path, "ab\ncd");
        // The file input is given as a local path; parsing with downloadFiles: true fills
        // FileData, and FileLink can also be fetched directly.
        var record = await Call.ExecuteCalculationAsync(connection, upper, false, new Dictionary<string, object> { ["file"] = path });
        var result = await record.ParseOutputAsync(downloadFiles: true);
        Assert.Equal(2L, result!.DrameZoResultItems[0].Value);
        Assert.Equal("AB\nCD", new StreamReader(result.DrameZoResultFileItems[0].FileData.GetStream()).ReadToEnd());
        Assert.Equal("AB\nCD", System.Text.Encoding.UTF8.GetString(await FileIO.GetFileFromBlobAsync(result.DrameZoResultFileItems[0].FileLink.ToString())));

        // a batch's JSON body names one file per item
        var body = await FileIO.FindAndUploadFiles(connection, upper.CalcId, Newtonsoft.Json.JsonConvert.SerializeObject(new { file = new[] { path, path } }), true);
        // The same path given twice gets two distinct names, the second as "in(1).txt".
        Assert.Equal(new[] { "in.txt", "in(1).txt" }, Newtonsoft.Json.Linq.JObject.Parse(body)["file"]!.Select(f => (string)f["FileName"]!));
    }

    [Fact]
    public async Task PdfCreateWritesAPdf()
    {
        var connection = Connect();
        var path = Path.Combine(TestEnv.DataHome, "out", "report.pdf");
        await PDF.Create(path, "<p>M = 4 kNm</p>", connection, new PDF.HeaderDetails { JobNumber = "12345" }, overwrite: true);
        // A file that starts with "%PDF" is taken as a written PDF.
        Assert.StartsWith("%PDF", File.ReadAllText(path));

        // a bare file name is written to the working folder
        Directory.SetCurrentDirectory(Path.GetDirectoryName(path)!);
        // The working folder is now the "out" folder, so the bare name lands beside report.pdf.
        await PDF.Create("bare.pdf", "<p>M = 4 kNm</p>", connection, overwrite: true);
        Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(Path.GetDirectoryName(path)!, "bare.pdf")));
    }

    [Fact]
    public async Task FailuresBecomeExceptionsWithTheBody()
    {
        var connection = Connect();
        var moment = await CalcNamed(connection, "Simply supported beam");
        // Leaving out the required L fails, and the message names it.
        var missing = await Assert.ThrowsAsync<Exception>(() => Call.ExecuteCalculationAsync(connection, moment, false, new Dictionary<string, object> { ["w"] = 1.0 }));
        Assert.Contains("Input 'L' is missing", missing.Message);
        // A token the server never issued is refused with "Unauthorized" in the message.
        var unsigned = new Connection(ConfigMode.PROXY, Task.FromResult("not-issued"));
        Assert.Contains("Unauthorized", (await Assert.ThrowsAsync<Exception>(() => Call.GetUsersAsync(unsigned))).Message);
        Environment.SetEnvironmentVariable("COMPUTE_CLIENTSECRET", "wrong");
        // The secret is put back to "test-secret" afterwards so later connections in the run can
        // sign in again.
        try { await Assert.ThrowsAnyAsync<Exception>(() => Call.GetUsersAsync(new Connection(ConfigMode.PROXY))); }
        finally { Environment.SetEnvironmentVariable("COMPUTE_CLIENTSECRET", "test-secret"); }

        // the caller's secret goes with the caller's id, whatever auth.json names
        Config.ClientId = "another-app";
        // Config.ClientId names a different app, yet a token is still issued for "test-client".
        // Resetting ClientId to null in finally keeps later tests off "another-app".
        try { Assert.NotEmpty(await AcquireToken.WithClientSecretAsync("test-client", "test-secret")); }
        finally { Config.ClientId = null; }
    }
}
