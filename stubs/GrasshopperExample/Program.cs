// Example of Grasshopper's part, on the Grasshopper stand-in (stubs/Grasshopper): opens a saved
// Compute component as Grasshopper opens a file (its calc restored from "calc", its inputs from the
// file, with the drop-downs placing it made), gives its inputs data and solves it (pre-solve and
// solve passes), and solves the Job, PDF and Download file components likewise; prints the outputs
// and messages.
//   GrasshopperExample compute "<calc name>" <Report? true|false> <input>=<v1>,<v2>... ...
//   GrasshopperExample upgrade "<calc name>" <input>=<v1>,<v2>... ...   (saved with the calc's oldest version)
//   GrasshopperExample job <job number> [<locale>]
//   GrasshopperExample pdf <folder> <file name> <html> <job number>   (Windows only: see the README)
//   GrasshopperExample download <text file> <download path> [<Download true|false>]
using System.Globalization;
using System.Reflection;
using Cyredor.Compute.Connect;
using Cyredor.Compute.Gh;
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
    // the drop-downs wired to inputs with a list of values, made where placing it (its dialog is WPF)
    // goes on after SetInputs
    typeof(ComputeGh_v2).BaseType!.GetMethod("SetOptions", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(opened, new object[] { new GH_Document() });
    return opened;
}

// Report? and each named input get their lists; an input wired to a drop-down takes its value.
void Give(ComputeGh_v2 component, bool report, IEnumerable<string> pairs)
{
    var values = pairs.Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a[1].Split(',').Select(Value).ToList());
    foreach (var input in component.Params.Input)
        input.AddVolatileDataList(new GH_Path(0), input.NickName == "Report?" ? new[] { report } : values.GetValueOrDefault(input.NickName) ?? new List<object>());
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
        Give(component, bool.Parse(args[2]), args.Skip(3));
        component.ComputeData();
        Print(component);
        break;
    }
    case "upgrade":
    {
        // the upgrade solves the component again, with the newest version
        var component = Open(await CalcNamed(args[1], oldest: true));
        Give(component, false, args.Skip(2));
        Console.WriteLine(await component.TryUpgrade());
        Print(component);
        break;
    }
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
        // a Compute component on the file calc, its file output wired into the Download file component
        var component = Open(await CalcNamed("Upper case file"));
        Give(component, false, new[] { "file=" + Path.GetFullPath(args[1]) });
        component.ComputeData();
        Print(component);
        var download = new DownloadFileComponent();
        download.Params.Input[0].AddSource(component.Params.Output.Single(o => o.NickName == "upper.txt"));
        download.Params.Input[1].AddVolatileDataList(new GH_Path(0), new[] { args[2] });
        download.Params.Input[2].AddVolatileDataList(new GH_Path(0), new[] { args.Length < 4 || bool.Parse(args[3]) });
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
