// Example of Grasshopper's part, on the Grasshopper stand-in (stubs/Grasshopper): opens a saved
// Compute component as Grasshopper opens a file (its calc restored from "calc", its inputs from the
// file), gives its inputs data and solves it (pre-solve and solve passes), and solves the Job, PDF
// and Download file components likewise; prints the outputs and messages.
//   GrasshopperExample compute "<calc name>" <Report? true|false> <input>=<v1>,<v2>... ...
//   GrasshopperExample upgrade "<calc name>"          (a component saved with the calc's oldest version)
//   GrasshopperExample job <job number> [<locale>]
//   GrasshopperExample pdf <folder> <file name> <html> <job number>   (Windows only: see the README)
//   GrasshopperExample download <text file> <download path>
using System.Globalization;
using Cyredor.Compute.Connect;
using Cyredor.Compute.Gh;
using Cyredor.Compute.Gh.CustomParams;
using Cyredor.Compute.Models;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Newtonsoft.Json;

var connection = new Connection();
async Task<Calc> CalcNamed(string name, bool oldest = false)
{
    var library = (await Call.GetLibrariesAsync(connection))[0];
    var versions = await Call.GetLibrariesVersionsAsync(connection, library.LibraryId, limit: 10);
    var version = oldest ? versions.Last() : versions.First();
    return (await Call.GetCalcsAsync(connection, version.LibraryVersionId, io: true)).Single(c => c.Name == name);
}

// A Compute component as saved in a file, then opened.
ComputeGh_v2 Open(Calc calc)
{
    var saved = new GH_Archive();
    saved.SetString("calc", JsonConvert.SerializeObject(calc));
    var placed = new ComputeGh_v2();
    placed.Read(saved);
    placed.SetInputs();
    var file = new GH_Archive();
    placed.Write(file);
    var opened = new ComputeGh_v2();
    opened.Read(file);
    return opened;
}

object Value(string text) =>
    double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : bool.TryParse(text, out var flag) ? flag : text;

void Print(GH_Component component)
{
    foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Blank })
        foreach (var message in component.RuntimeMessages(level)) Console.WriteLine($"{level}: {message}");
    foreach (var output in component.Params.Output)
        Console.WriteLine($"{output.NickName}: " + string.Join(" ", output.VolatileData.Paths.Select(p =>
            p + " " + JsonConvert.SerializeObject(output.VolatileData.get_Branch(p).Cast<object>().Select(g => g.GetType().GetProperty("Value")?.GetValue(g) ?? g.ToString())))));
}

switch (args[0])
{
    case "compute":
    {
        var component = Open(await CalcNamed(args[1]));
        var values = args.Skip(3).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a[1].Split(',').Select(Value).ToList());
        foreach (var input in component.Params.Input)
            input.AddVolatileDataList(new GH_Path(0), input.NickName == "Report?" ? new[] { bool.Parse(args[2]) } : values.GetValueOrDefault(input.NickName) ?? new List<object>());
        component.ComputeData();
        Print(component);
        break;
    }
    case "upgrade":
        Console.WriteLine(await Open(await CalcNamed(args[1], oldest: true)).TryUpgrade());
        break;
    case "job":
    {
        var job = new JobDetails();
        job.Params.Input[0].AddVolatileDataList(new GH_Path(0), new[] { args[1] });
        if (args.Length > 2) job.Params.Input[7].AddVolatileDataList(new GH_Path(0), new[] { args[2] });
        job.ComputeData();
        Print(job);
        var header = ((HeaderDetailsGoo)job.Params.Output[0].VolatileData.AllData(true).First()).Value;
        Console.WriteLine(JsonConvert.SerializeObject(header));
        break;
    }
    case "pdf":
        await SolvePdf();
        break;
    case "download":
    {
        // the file output of a calc run, as the Download file component receives it
        var run = await Call.ExecuteCalculationAsync(connection, await CalcNamed("Upper case file"), false, new Dictionary<string, object> { ["file"] = Path.GetFullPath(args[1]) });
        var fileItem = (await run.ParseOutputAsync())!.DrameZoResultFileItems[0];
        var download = new DownloadFileComponent();
        download.Params.Input[0].AddVolatileDataList(new GH_Path(0), new[] { new GH_FileResult(new FileResult(fileItem)) });
        download.Params.Input[1].AddVolatileDataList(new GH_Path(0), new[] { args[2] });
        download.Params.Input[2].AddVolatileDataList(new GH_Path(0), new[] { true });
        download.ComputeData();
        Print(download);
        break;
    }
}

// in a function of its own: the PDF component's type loads only where its menu's WinForms types do
async Task SolvePdf()
{
    var job = new JobDetails();
    job.Params.Input[0].AddVolatileDataList(new GH_Path(0), new[] { args[4] });
    job.ComputeData();
    Print(job);
    var pdf = new Cyredor.Compute.Gh.PDF();
    foreach (var (index, value) in new (int, object)[] { (0, args[1]), (1, args[2]), (2, args[3]), (4, true) })
        pdf.Params.Input[index].AddVolatileDataList(new GH_Path(0), new[] { value });
    pdf.Params.Input[3].AddSource(job.Params.Output[0]);
    pdf.ComputeData();
    // its solution prints in the background; it clears its "Printing..." message when done
    for (int i = 0; i < 600 && pdf.RuntimeMessages(GH_RuntimeMessageLevel.Blank).Count > 0; i++) await Task.Delay(100);
    Print(pdf);
    Console.WriteLine(File.Exists(Path.Combine(args[1], args[2])) ? "written" : "not written");
}
