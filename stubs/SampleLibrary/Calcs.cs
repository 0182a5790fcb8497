// Stand-in: a small calculation library, the kind of library a calc author writes with 014's
// attributes, so that stubs/ComputeApi has calcs to list and run.
using Cyredor.Compute.DotNetSdk;
using Cyredor.Compute.DotNetSdk.Attributes;
using Cyredor.Compute.DotNetSdk.Enums;
using Cyredor.Compute.DotNetSdk.FileIO;
using Cyredor.Compute.DotNetSdk.FileIO.Interfaces;
using static Cyredor.Compute.SampleLibrary.Items;

namespace Cyredor.Compute.SampleLibrary;

internal static class Items
{
    public static DrameZoResultItem Item(string symbol, object value, string description) => new() { Symbol = symbol, Value = value, Description = description };
}

public enum Material { Steel, Timber, Concrete }

public static class Beam
{
    [Calculation("Simply supported beam", "Mid-span moment of a uniformly loaded beam", "jane.doe@company.example", LevelOfReview.Complete)]
    [PersistentCalcID("5d6f2a3e-1b7c-4c1e-9a43-2f1e8a0b7c11")]
    [Revision(1, 0, 0, "First issue")]
    [Revision(1, 1, 0, "Adds the label")]
    [Output("M", "Mid-span moment", "kNm", "M")]
    [Output("label", "The beam's label", "", "")]
    public static DrameZoResult Moment(
        [Input("w", "Uniform load", "kN/m", "w")] double w,
        [Input("L", "Span", "m", "L")] double L,
        [Input("label", "Label", "", "")] string label = "beam")
    {
        var m = w * L * L / 8;
        return new DrameZoResult
        {
            DrameZoResultItems = new() { Item("M", m, "Mid-span moment"), Item("label", label, "The beam's label") },
            DrameZoReport = $"M = w L^2 / 8 = {w} x {L}^2 / 8 = {m} kNm",
            DrameZoReport_HTML = $"<p>M = w L<sup>2</sup> / 8 = {m} kNm</p>",
        };
    }

    [Calculation("Self weight", "Weight per metre of a section in the chosen material", "jane.doe@company.example", LevelOfReview.Complete)]
    [PersistentCalcID("8a0c4b52-6d3e-4f7a-b1c2-9e5d7f3a2b40")]
    [Revision(1, 0, 0, "First issue")]
    [Output("g", "Self weight", "kN/m", "g")]
    public static DrameZoResult SelfWeight(
        [Input("material", "Material", "", "")] Material material,
        [Input("A", "Area", "m2", "A")] double A)
    {
        var density = material switch { Material.Steel => 78.5, Material.Timber => 5.0, _ => 25.0 };
        return new DrameZoResult { DrameZoResultItems = new() { Item("g", density * A, "Self weight") } };
    }

    [Calculation("Utilisation check", "Demand over capacity, with errors, warnings and a report", "jane.doe@company.example", LevelOfReview.WorkInProgress)]
    [PersistentCalcID("c3e1f9a7-2d4b-4a6c-8e0f-1b3d5a7c9e21")]
    [Revision(1, 0, 0, "First issue")]
    [Output("U", "Utilisation", "", "U")]
    public static DrameZoResult Utilisation(
        [Input("demand", "Demand", "kN", "E")] double demand,
        [Input("capacity", "Capacity", "kN", "R")] double capacity)
    {
        var result = new DrameZoResult { Errors = new(), Warnings = new(), Remarks = new(), DrameZoResultItems = new() };
        if (capacity <= 0)
        {
            result.Errors.Add("The capacity must be greater than zero");
            return result;
        }
        var u = demand / capacity;
        if (u > 1) result.Warnings.Add($"Utilisation {u:0.00} exceeds 1");
        result.DrameZoResultItems.Add(Item("U", u, "Utilisation"));
        result.DrameZoReport = $"U = {demand} / {capacity} = {u:0.000}";
        result.DrameZoReport_HTML = $"<p>U = {demand} / {capacity} = {u:0.000}</p>";
        return result;
    }
}

public static class Text
{
    [Calculation("Upper case file", "Writes the text file's content in upper case", "jane.doe@company.example", LevelOfReview.Complete)]
    [PersistentCalcID("f47ac10b-58cc-4372-a567-0e02b2c3d479")]
    [Revision(1, 0, 0, "First issue")]
    [Output("lines", "Number of lines", "", "n")]
    [FileOutput("upper", "The file in upper case", "", ".txt")]
    public static DrameZoResult Upper([FileInput("file", "A text file", "", new[] { ".txt" })] IComputeFile file)
    {
        var text = file.GetStreamReader().ReadToEnd();
        var output = new ComputeFile(System.Text.Encoding.UTF8.GetBytes(text.ToUpperInvariant()), "upper.txt");
        return new DrameZoResult
        {
            DrameZoResultItems = new() { Item("lines", text.Split('\n').Length, "Number of lines") },
            DrameZoResultFileItems = new() { new DrameZoResultFileItem { FileName = "upper.txt", FileType = ".txt", FileData = output, Description = "The file in upper case" } },
        };
    }
}
