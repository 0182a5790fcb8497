/*
 * Solves the Grasshopper components on their own and checks their output trees and runtime
 * messages. CalcNamed starts StandIn, lists up to ten versions of library 14 and picks the named
 * calc from the first version or, with oldest set, from the last. Open places a ComputeGh_v2 from
 * a saved calc, builds its inputs and writes it to a second archive. It then returns the component
 * read from that archive, so every test works on a reopened component. Give and Branch put data
 * into parameter trees and read plain values out of them by path.
 */
using System.Runtime.CompilerServices;
using Cyredor.Compute.Connect;
using Cyredor.Compute.Gh.CustomParams;
using Cyredor.Compute.Models;
using Cyredor.Compute.Tests;
using GH_IO.Serialization;
using Microsoft.EntityFrameworkCore;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyredor.Compute.Gh.Tests;

/// <summary>The components solved by the Grasshopper stand-in, as the example joins them.</summary>
public class GhTests
{
    private static readonly string DataHome = StandIn.UseDataHome("gh");

    [ModuleInitializer]
    public static void Init() => Directory.CreateDirectory(DataHome);

    private static async Task<Calc> CalcNamed(string name, bool oldest = false)
    {
        StandIn.Start();
        var connection = new Connection();
        // The list is treated as newest first: First gives the latest version and Last the oldest,
        // which the upgrade test relies on.
        var versions = await Call.GetLibrariesVersionsAsync(connection, 14, limit: 10);
        return (await Call.GetCalcsAsync(connection, (oldest ? versions.Last() : versions.First()).LibraryVersionId, io: true)).Single(c => c.Name == name);
    }

    /// <summary>A Compute component saved with the calc, then opened from the file.</summary>
    private static ComputeGh_v2 Open(Calc calc)
    {
        var saved = new GH_Archive();
        // The calc is stored as JSON under the "calc" key.
        saved.SetString("calc", JsonConvert.SerializeObject(calc));
        var placed = new ComputeGh_v2();
        placed.Read(saved);
        // Builds the input parameters from the calc before writing, so the component returned by
        // Open is read from an archive that already holds them.
        placed.SetInputs();
        var file = new GH_Archive();
        placed.Write(file);
        var opened = new ComputeGh_v2();
        opened.Read(file);
        return opened;
    }

    private static void Give(IGH_Param param, params (GH_Path Path, object[] Items)[] branches)
    {
        // Each branch's items are added as volatile data at its path; paths not given stay empty.
        foreach (var (path, items) in branches) param.AddVolatileDataList(path, items);
    }

    private static List<object> Branch(IGH_Param param, GH_Path path) =>
        param.VolatileData.get_Branch(path).Cast<object>().Select(g => g.GetType().GetProperty("Value")!.GetValue(g)).ToList();

    [Fact]
    public async Task AnOpenedComputeComponentHasItsCalcsInputs()
    {
        var component = Open(await CalcNamed("Simply supported beam"));
        Assert.Equal(new[] { "w", "L", "label", "Report?" }, component.Params.Input.Select(p => p.NickName));
        Assert.Equal("Simply supported beam", component.NickName);
    }

    [Fact]
    public async Task ComputeSolvesEachItemAndMirrorsTheInputTree()
    {
        var component = Open(await CalcNamed("Simply supported beam"));
        // Branch 0 holds one item per input and branch 1 holds two, while Report? gets only branch
        // 0.
        Give(component.Params.Input[0], (new GH_Path(0), new object[] { 1.0 }), (new GH_Path(1), new object[] { 2.0, 3.0 }));
        Give(component.Params.Input[1], (new GH_Path(0), new object[] { 8.0 }), (new GH_Path(1), new object[] { 8.0, 8.0 }));
        Give(component.Params.Input[2], (new GH_Path(0), new object[] { "a" }), (new GH_Path(1), new object[] { "b", "c" }));
        Give(component.Params.Input[3], (new GH_Path(0), new object[] { true }));
        component.ComputeData();
        var m = component.Params.Output.Single(p => p.NickName == "M");
        // Each item is solved alone: 1×8²/8 = 8, then 16 and 24, at the same paths as the inputs.
        Assert.Equal(new List<object> { 8.0 }, Branch(m, new GH_Path(0)));
        Assert.Equal(new List<object> { 16.0, 24.0 }, Branch(m, new GH_Path(1)));
        Assert.Contains("8 kNm", (string)Branch(component.Params.Output.Single(p => p.NickName == "Report"), new GH_Path(0))[0]);
    }

    [Fact]
    public async Task CalcErrorsAndMismatchedStructuresBecomeMessages()
    {
        var failing = Open(await CalcNamed("Utilisation check"));
        Give(failing.Params.Input[0], (new GH_Path(0), new object[] { 1.0 }));
        Give(failing.Params.Input[1], (new GH_Path(0), new object[] { 0.0 }));
        failing.ComputeData();
        Assert.Contains("The capacity must be greater than zero", failing.RuntimeMessages(GH_RuntimeMessageLevel.Error));

        var mismatched = Open(await CalcNamed("Utilisation check"));
        // Two items against one give differing structures, and the component then has no output
        // parameters at all.
        Give(mismatched.Params.Input[0], (new GH_Path(0), new object[] { 1.0, 2.0 }));
        Give(mismatched.Params.Input[1], (new GH_Path(0), new object[] { 4.0 }));
        mismatched.ComputeData();
        Assert.Contains("All inputs must have the same data structure!", mismatched.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        Assert.Empty(mismatched.Params.Output);
    }

    [Fact]
    public async Task ComponentsUpgradeToTheNewestRevisionOnly()
    {
        // A component opened on the oldest version upgrades to 1.1.0, and one already on the
        // newest reports that it is up to date.
        Assert.Equal("Simply supported beam: upgraded to 1.1.0", await Open(await CalcNamed("Simply supported beam", oldest: true)).TryUpgrade());
        Assert.Equal("Simply supported beam: Already up to date", await Open(await CalcNamed("Simply supported beam")).TryUpgrade());
        // Version parts compare as numbers, so 10 beats 9, and the pre-release suffix is ignored:
        // 1.10.0-beta equals 1.10.0.
        var newer = new Revision(new ChangeLogEntry { Revision = "1.10.0-beta" });
        Assert.True(newer > new Revision(new ChangeLogEntry { Revision = "1.9.3" }));
        Assert.True(newer == new Revision(new ChangeLogEntry { Revision = "1.10.0" }));
        // Newest compares numerically, so 2.0.0 wins over 1.10.0 and 1.9.9.
        Assert.Equal("2.0.0", Revision.Newest(new() { new() { Revision = "1.9.9" }, new() { Revision = "2.0.0" }, new() { Revision = "1.10.0" } }).Text);
    }

    [Fact]
    public async Task TheUsersJobNumberReachesTheCalcRecord()
    {
        // The job number is read from the process environment and stays set for the rest of this
        // test process.
        Environment.SetEnvironmentVariable("jobNumber", "12345600");
        var component = Open(await CalcNamed("Utilisation check"));
        Give(component.Params.Input[0], (new GH_Path(0), new object[] { 1.0 }));
        Give(component.Params.Input[1], (new GH_Path(0), new object[] { 2.0 }));
        component.ComputeData();
        // Opens compute.db under StandIn.Data with SQLite and reads the record with the highest
        // id.
        using var db = new ComputeContext(new DbContextOptionsBuilder<ComputeContext>().UseSqlite($"Data Source={Path.Combine(StandIn.Data, "compute.db")}").Options);
        Assert.Equal("12345600", db.CalcRecords.OrderBy(r => r.CalcRecordId).Last().JobNumber);
    }

    [Fact]
    public void JobGivesHeaderDetailsWithASupportedLocale()
    {
        // Clears the stored job number so the first component has none and warns.
        Utils.JobNumber = "";
        var none = new JobDetails();
        none.ComputeData();
        Assert.Contains("Enter a job number", none.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

        var job = new JobDetails();
        Give(job.Params.Input[0], (new GH_Path(0), new object[] { "12345600" }));
        // Input 7 is the locale, and the padded upper-case code still parses to de.
        Give(job.Params.Input[7], (new GH_Path(0), new object[] { " DE " }));
        job.ComputeData();
        Assert.Equal(Connect.PDF.Locale.de, ((HeaderDetailsGoo)job.Params.Output[0].VolatileData.AllData(true).Single()).Value.Locale);

        var unsupported = new JobDetails();
        Give(unsupported.Params.Input[7], (new GH_Path(0), new object[] { "fr" }));
        unsupported.ComputeData();
        var header = ((HeaderDetailsGoo)unsupported.Params.Output[0].VolatileData.AllData(true).Single()).Value;
        // The header still carries 12345600 even though this component got no job number input.
        Assert.Equal((Connect.PDF.Locale.en, "12345600"), (header.Locale, header.JobNumber));
        // The fallback is reported at the Blank message level, not as a warning.
        Assert.Contains("Locale 'fr' not supported, defaulting to 'en'", unsupported.RuntimeMessages(GH_RuntimeMessageLevel.Blank));
    }

    [Fact]
    public async Task DownloadWritesTheComputeComponentsFileOutput()
    {
        var input = Path.Combine(DataHome, "in.txt");
        File.WriteAllText(input, "abc");
        var component = Open(await CalcNamed("Upper case file"));
        Give(component.Params.Input[0], (new GH_Path(0), new object[] { input }));
        component.ComputeData();
        var output = component.Params.Output.Single(p => p.NickName == "upper.txt");
        var result = (GH_FileResult)output.VolatileData.AllData(true).Single();

        var download = new DownloadFileComponent();
        var target = Path.Combine(DataHome, "out.txt");
        // The download gets the file result by connecting to the compute output rather than
        // through given data.
        download.Params.Input[0].AddSource(output);
        Give(download.Params.Input[1], (new GH_Path(0), new object[] { target }));
        Give(download.Params.Input[2], (new GH_Path(0), new object[] { true }));
        download.ComputeData();
        Assert.Equal(new List<object> { true }, Branch(download.Params.Output[0], new GH_Path(0)));
        // The calc upper-cased the file, and the download wrote it to the target path.
        Assert.Equal("ABC", File.ReadAllText(target));

        // a file result saved in a file reads back
        var archive = new GH_Archive();
        result.Write(archive);
        var read = new GH_FileResult();
        read.Read(archive);
        // Only the file name and the download URI are compared after the round trip.
        Assert.Equal((result.FileResult.FileName, result.FileResult.DownloadUri), (read.FileResult.FileName, read.FileResult.DownloadUri));

        // it casts only to a file result
        Assert.True(result.CastTo(out FileResult _));
        Assert.False(result.CastTo(out string _));
    }
}
