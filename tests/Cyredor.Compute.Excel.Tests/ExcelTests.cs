/*
 * Drives the Excel add-in through ExcelHost on one workbook in a folder of its own, calling
 * worksheet functions by registered name and reading cells back. Sheet builds everything lazily on
 * first use and caches it in a static field. In order, it starts StandIn, writes excel.txt with
 * one enabled library set to latest, adds the workbook and sheet, makes the workbook active, loads
 * ExcelAddin and stores a job record in the workbook's custom XML. Cell evaluates a function as if
 * it were entered in a given cell. The tests share the one sheet, so parallel runs are off.
 */
using System.Runtime.CompilerServices;
using Cyredor.Compute.Excel.XMLSettings;
using Cyredor.Compute.Models;
using Cyredor.Compute.Tests;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using Xunit;
using Range = Microsoft.Office.Interop.Excel.Range;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyredor.Compute.Excel.Tests;

/// <summary>The add-in as Excel loads it (stubs/ExcelDna's ExcelHost), on a workbook saved in a folder.</summary>
public class ExcelTests
{
    private const string Moment = "Cyredor.Compute.SampleLibrary.Beam.Moment_moment";
    private const string Utilisation = "Cyredor.Compute.SampleLibrary.Beam.Utilisation_utilisation";
    private static readonly string DataHome = StandIn.UseDataHome("excel");
    private static readonly string Settings = Path.Combine(DataHome, "Cyredor", "Compute");
    private static readonly string Folder = Path.Combine(DataHome, "book");
    /// <summary>
    /// Null until the first Sheet call; after that every test reuses the same workbook, so cells
    /// written by one test remain for the next.
    /// </summary>
    private static Worksheet _sheet;

    [ModuleInitializer]
    public static void Init()
    {
        Directory.CreateDirectory(Folder);
    }

    private static Worksheet Sheet()
    {
        if (_sheet != null) return _sheet;
        StandIn.Start();
        File.WriteAllText(Path.Combine(Settings, "excel.txt"), "[{\"Name\":\"lib\",\"UserVersion\":\"latest\",\"LibraryId\":14,\"Enabled\":true}]");
        var workbook = ExcelHost.Application.Workbooks.Add("Book1.xlsx", Folder);
        _sheet = workbook.Sheets.Add("Sheet1");
        ExcelHost.Application.ActiveWorkbook = workbook;
        ExcelHost.Load(new ExcelAddin());
        // Records the job with the workbook's folder as WorkbookPath, which the job-number tests
        // compare against.
        CustomXML.Write(new Job { Value = "12345600", AdditionalProps = new() { ["WorkbookPath"] = Folder, ["UpdatedAt"] = DateTime.Now } });
        return _sheet;
    }

    /// <summary>
    /// The address matters: messages that the function writes to other cells are prefixed with it.
    /// </summary>
    private static object Cell(string address, string function, params object[] arguments) => ExcelHost.Calculate(Sheet().Range[address], function, arguments);

    [Fact]
    public void ACalcFunctionComputesItsChosenOutput()
    {
        // Arguments are the calc inputs w, L and label, then a message cell, the output to return
        // and a file name for file outputs; w=2 and L=4 give M = 2×4²/8 = 4.
        Assert.Equal(4.0, Cell("A1", Moment, 2.0, 4.0));
        // With label left empty, the label output gives "beam".
        Assert.Equal("beam", Cell("A2", Moment, 2.0, 4.0, null, null, "label"));
        Assert.Contains("w L^2 / 8", (string)Cell("A3", Moment, 2.0, 4.0, null, null, "report"));
        // File outputs are written into the workbook's folder, and the function returns the full
        // path.
        Assert.Equal(Path.Combine(Folder, "m.html"), Cell("A4", Moment, 2.0, 4.0, null, null, "report_html", "m.html"));
        Assert.Contains("<p>M = w L<sup>2</sup> / 8 = 4 kNm</p>", File.ReadAllText(Path.Combine(Folder, "m.html")));
        Assert.Equal(Path.Combine(Folder, "m.json"), Cell("A5", Moment, 2.0, 4.0, null, null, "json", "m.json"));
        // An unknown output name returns a message string instead of throwing.
        Assert.StartsWith("No data identified by symbol 'X'", (string)Cell("A6", Moment, 2.0, 4.0, null, null, "X"));
        Assert.Equal(4.0, Cell("A9", Moment, 2.0, 4.0, null, null, "results"));
        // With L missing and no message cell, the function returns the error text itself.
        Assert.Equal("Error, inputs: Input item \"L\" was missing", Cell("A7", Moment, 2.0));
        Cell("A7", Moment, 2.0, null, null, "C7");
        // Given C7 as the message cell, the same text is written there, prefixed with the calling
        // cell's address.
        Assert.Equal("A7 Error, inputs: Input item \"L\" was missing", Sheet().Range["C7"].Value);
        var fromCells = Sheet().Range["D1"];
        fromCells.Value = 3.0;
        // A range argument is read by its value: w is D1 = 3 and L = 2, so 3×2²/8 = 1.5.
        Assert.Equal(1.5, Cell("A8", Moment, fromCells, 2.0));
    }

    [Fact]
    public void CalcMessagesGoToTheEwrCellAndAreClearedByTheSameCell()
    {
        var ewr = Sheet().Range["C5"];
        // The returned text ends in a newline, and the copy in C5 carries the B1 prefix.
        Assert.Equal("Error: The capacity must be greater than zero\n", Cell("B1", Utilisation, 2.0, 0.0, "C5"));
        Assert.Equal("B1 Error: The capacity must be greater than zero\n", ewr.Value);
        Assert.Equal(0.5, Cell("B1", Utilisation, 2.0, 4.0, "C5"));
        // A later success from the same cell clears C5; the next step shows that only text
        // prefixed with that cell's address is removed.
        Assert.Null(ewr.Value);
        // a message another cell wrote stays
        ewr.Value = "B9 Error: kept";
        Assert.Equal(0.5, Cell("B1", Utilisation, 2.0, 4.0, "C5"));
        Assert.Equal("B9 Error: kept", ewr.Value);
        // a merged EWR cell is cleared whole
        var merged = Sheet().Range["E1:F1"];
        merged.Merge();
        // The merged area E1:F1 is addressed by its top-left cell, and the whole merge is cleared
        // on success.
        Cell("B2", Utilisation, 1.0, 0.0, "E1");
        Assert.StartsWith("B2 Error", Sheet().Range["E1"].Value);
        Cell("B2", Utilisation, 1.0, 2.0, "E1");
        Assert.Null(Sheet().Range["E1"].Value);
    }

    [Fact]
    public void JsonFunctionsExpandAndBuildJson()
    {
        // Each list item becomes a cell, integers come back as long, and nested arrays stay as
        // JSON text; true lays the items out in a row, while the default gives a column.
        Assert.Equal(new object[,] { { 1L, "a", "[2]" } }, Cell("G1", "DrameZo.JSON.ExpandJsonListToRange", "[1,\"a\",[2]]", true));
        Assert.Equal(new object[,] { { 1L }, { 2L } }, Cell("G1", "DrameZo.JSON.ExpandJsonListToRange", "[1,2]"));
        // Invalid JSON and a JSON object give the same one-cell message.
        Assert.Equal(new object[,] { { "Input string is not a valid json list" } }, Cell("G1", "DrameZo.JSON.ExpandJsonListToRange", "not json"));
        Assert.Equal(new object[,] { { "Input string is not a valid json list" } }, Cell("G1", "DrameZo.JSON.ExpandJsonListToRange", "{\"a\":1}"));
        // A JSON null becomes an empty cell.
        Assert.Equal(new object[,] { { 1L }, { null } }, Cell("G1", "DrameZo.JSON.ExpandJsonListToRange", "[1,null]"));
        // Position -1 counts from the end; 3 is past the last index, 2, of a three-item list, so
        // it gives a message.
        Assert.Equal(3L, Cell("G1", "DrameZo.JSON.GetListItemByPosition", "[1,2,3]", -1.0));
        Assert.StartsWith("Input position '3' is outside", (string)Cell("G1", "DrameZo.JSON.GetListItemByPosition", "[1,2,3]", 3.0));
        Assert.Equal(new object[,] { { "x" }, { "y" } }, Cell("G1", "DrameZo.JSON.GetJsonKeys", "{\"a\":{\"x\":1,\"y\":2}}", "a"));
        Assert.Equal(new object[,] { { "Could not find key on object" } }, Cell("G1", "DrameZo.JSON.GetJsonKeys", "{\"a\":1}", "b"));
        Assert.Equal("{\"x\":1}", Cell("G1", "DrameZo.JSON.GetJsonObjectValueByKey", "{\"a\":{\"x\":1}}", "a"));
        Assert.Equal("No key entered", Cell("G1", "DrameZo.JSON.GetJsonObjectValueByKey", "{\"a\":1}"));
        var cells = Sheet().Range["H1:H3"];
        cells.Value = new object[,] { { 1.0 }, { "{\"k\":2}" }, { null } };
        // Numbers keep a decimal point, text that parses as JSON is embedded as an object, and the
        // empty cell is dropped.
        Assert.Equal("[1.0,{\"k\":2}]", Cell("G1", "DrameZo.JSON.RangeToJsonList", cells));
        // Keys and values pair by position, as the expected string shows.
        Assert.Equal("{\"a\": 1.0,\"b\": \"t\"}", Cell("G1", "DrameZo.JSON.KeysValuesToJsonObject", new object[] { "a", "b" }, new object[] { 1.0, "t" }));
    }

    [Fact]
    public void FileHtmlAndPdfFunctionsWriteTheirFiles()
    {
        var text = Path.Combine(Folder, "t.txt");
        Assert.Equal(text, Cell("J1", "DrameZo.FileSystem.WriteFile", text, "hello"));
        Assert.Equal("hello", Cell("J2", "DrameZo.FileSystem.ReadFile", text));
        Assert.Equal(Folder, Cell("J3", "DrameZo.FileSystem.CurrentDirectory"));
        // A missing file gives #N/A rather than an exception.
        Assert.Equal(ExcelError.ExcelErrorNA, Cell("J4", "DrameZo.FileSystem.ReadFile", Path.Combine(Folder, "none.txt")));

        File.WriteAllText(Path.Combine(Folder, "r.html"), "<html><body><p>report</p></body></html>");
        // Relative names resolve against the workbook's folder, and the same source may be listed
        // twice.
        Cell("J5", "DrameZo.HTML.Combine", "both.html", "r.html", "r.html");
        Assert.Contains("<div><p>report</p></div><div><p>report</p></div>", File.ReadAllText(Path.Combine(Folder, "both.html")));

        var pdf = Path.Combine(Folder, "r.pdf");
        Assert.Equal(pdf, Cell("J6", "DrameZo.PDF.PrintToPDF", "r.html", "r.pdf", "Jane", true));
        Assert.Equal(Path.Combine(Folder, "two.pdf"), Cell("J7", "DrameZo.PDF.Combine", Path.Combine(Folder, "two.pdf"), pdf, pdf));
        // Merging the PDF with itself must give a larger file than one copy.
        Assert.True(new FileInfo(Path.Combine(Folder, "two.pdf")).Length > new FileInfo(pdf).Length);
    }

    [Fact]
    public void TheSavedJobNumberIsReadBack()
    {
        Assert.Equal("12345600", Cell("K1", "DrameZo.Job.ReadWorkbookJobNumber"));
        // The status is Valid only for the folder stored as WorkbookPath; any other path reads as
        // DifferentFolder.
        Assert.Equal(Job.JobNumberStatus.Valid, Job.GetJobNumberStatus(Folder));
        Assert.Equal(Job.JobNumberStatus.DifferentFolder, Job.GetJobNumberStatus(Path.Combine(Folder, "moved")));
        // JSON holding '>' survives the workbook's XML
        CustomXML.Write(new Job { Value = "a>b", AdditionalProps = new() { ["WorkbookPath"] = Folder, ["UpdatedAt"] = DateTime.Now } });
        Assert.Equal("a>b", Cell("K2", "DrameZo.Job.ReadWorkbookJobNumber"));
        // Restores the first job record so later tests on the shared workbook still read 12345600.
        CustomXML.Write(new Job { Value = "12345600", AdditionalProps = new() { ["WorkbookPath"] = Folder, ["UpdatedAt"] = DateTime.Now } });
    }

    [Fact]
    public async Task TheTemplateFillsTheActiveCellsAndFindsBlockingCells()
    {
        var calc = Lookup.idToCalcs.Values.Single(c => c.Name == "Self weight");
        ExcelHost.Application.ActiveCell = Sheet().Range["B10"];
        Sheet().Range["C12"].Value = "in the way";
        // The template's area starts at the active cell B10; C12 lies inside it, so the check
        // returns true and names C12.
        Assert.True(TemplateUtils.TryGetNonEmptyCellsInRange(calc, out var blocking));
        Assert.Equal(new[] { "C12" }, blocking);
        await TemplateUtils.InsertCalculationTemplate(calc);
        // The header row sits at the active cell, with each input and its unit followed by the
        // output; values go two rows lower, in row 12.
        Assert.Equal(new object[,] { { "material", "A (m2)", "g (kN/m)" } }, Sheet().Range["B10:D10"].Value);
        // An option input gets a list validation built from its values joined by commas.
        Assert.Equal("Steel,Timber,Concrete", Sheet().Range["B12"].Validation.Formula1);
        Assert.Equal(new object[,] { { "Steel", "0.01" } }, Sheet().Range["B12:C12"].Value);
        // The formula cell calls the calc's function with the input cells in order.
        Assert.Equal($"={Helpers.ConstructCalculationName(calc)}(B12,C12)", Sheet().Range["D12"].Value);
        Assert.Equal(true, Sheet().Range["B10"].Font.Bold);
    }

    [Fact]
    public void TypeRulesConvertAndCheckCells()
    {
        Assert.Equal(ValueTypes.Number, TypeHelpers.TranslateTypeToValueTypes(new Input { Type = "System.Double" }));
        // An input with a Values list maps to Option, and a List of Double maps to NumberList.
        Assert.Equal(ValueTypes.Option, TypeHelpers.TranslateTypeToValueTypes(new Input { Type = "Some.Enum", Values = new() { "a", "b" } }));
        Assert.Equal(ValueTypes.NumberList, TypeHelpers.TranslateTypeToValueTypes(new Input { Type = "System.Collections.Generic.List`1[[System.Double, System.Private.CoreLib]]" }));
        Assert.Equal("(number)", "(" + TypeHelpers.TranslateTypeToUserFriendly(new Input { Type = "System.Int32" }) + ")");
        // With the flag true, a missing cell for an input throws ArgumentException.
        Assert.Throws<ArgumentException>(() => TypeHelpers.CheckInputCell(ExcelMissing.Value, new Input { Name = "x", Type = "System.Double" }, true, "Error, inputs"));
        Assert.Equal(2.5, Helpers.ParseResult(2.5));
        // Non-scalar results are turned into JSON text.
        Assert.Equal("{\"a\":[1]}", Helpers.ParseResult(new Dictionary<string, object> { ["a"] = new[] { 1 } }));
        Assert.Equal("AB", Helpers.ColumnNumberToLetter(27));
    }
}
