// Example of Excel's part, on the Excel stand-ins (stubs/ExcelDna, stubs/ExcelInterop): opens a
// workbook saved in a folder, stores its job number as the job number dialog would, loads the
// add-in as Excel-DNA does (AutoOpen), then either lists the registered functions, calculates one
// in cell A1 as a cell formula would, or inserts a calc's template at B2 as the ribbon does.
//   ExcelExample <folder> [<function> [arguments...]]    arguments: numbers, TRUE/FALSE, text, or =B3 for a cell
//   ExcelExample <folder> --template <function>
using System.Globalization;
using Cyredor.Compute.Excel;
using Cyredor.Compute.Excel.XMLSettings;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;

var folder = Path.GetFullPath(args[0]);
var application = ExcelHost.Application;
var workbook = application.Workbooks.Add("Book1.xlsx", folder);
var sheet = workbook.Sheets.Add("Sheet1");
application.ActiveWorkbook = workbook;

ExcelHost.Load(new ExcelAddin());
CustomXML.Write(new Job { Value = "12345600", AdditionalProps = new() { ["WorkbookPath"] = folder, ["UpdatedAt"] = DateTime.Now } });
if (args.Length == 1)
{
    foreach (var name in Lookup.idToCalcs.Values.Select(Helpers.ConstructCalculationName)) Console.WriteLine(name);
    return;
}
if (args[1] == "--template")
{
    application.ActiveCell = sheet.Range["B2"];
    await TemplateUtils.InsertCalculationTemplate(Lookup.idToCalcs.Values.Single(c => Helpers.ConstructCalculationName(c) == args[2]));
    for (int row = 2; row <= 4; row++)
        Console.WriteLine(string.Join(" | ", Enumerable.Range(2, 8).Select(column => (object)new Microsoft.Office.Interop.Excel.Range(sheet, row, column).Value ?? "")));
    return;
}
object Argument(string text) =>
    text.StartsWith('=') ? sheet.Range[text[1..]]
    : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number
    : bool.TryParse(text, out var flag) ? flag : text;
var result = ExcelHost.Calculate(sheet.Range["A1"], args[1], args.Skip(2).Select(Argument).ToArray());
Console.WriteLine(result is object[,] block
    ? string.Join("\n", Enumerable.Range(0, block.GetLength(0)).Select(r => string.Join(" | ", Enumerable.Range(0, block.GetLength(1)).Select(c => block[r, c]))))
    : result);
