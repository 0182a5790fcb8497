// Stand-in for Microsoft.Office.Interop.Excel (not served): Excel itself, in memory. An application
// holds workbooks of worksheets of cells; a range is a block of cells on one sheet. Only the
// members the Excel add-in (010) calls, and those its host example needs to lay out a sheet.
using System.Collections;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Holds Excel's object model in memory: the application owns workbooks, each workbook owns
    /// sheets and custom XML parts, and each sheet keeps a dictionary of cells that a cell enters
    /// when it is first set or styled. A Range is a rectangle of 1-based row and column numbers
    /// over one sheet's cells.
    /// </summary>
    public class Application
    {
        /// <summary>
        /// Gives the system account name, unlike Excel, which gives the user name set in Office.
        /// </summary>
        public string UserName { get; set; } = Environment.UserName;
        public Workbooks Workbooks { get; } = new();
        public Workbook ActiveWorkbook { get; set; }
        public Range ActiveCell { get; set; }
        public RTD RTD { get; } = new();
    }

    public class RTD
    {
        public int ThrottleInterval { get; set; } = 2000;
    }

    public class Workbooks : IEnumerable
    {
        private readonly List<Workbook> _workbooks = new();

        /// <summary>
        /// The arguments set the new workbook's name and folder, unlike Excel's Workbooks.Add,
        /// which takes an optional template and names the workbook itself.
        /// </summary>
        public Workbook Add(string name, string path = "")
        {
            var workbook = new Workbook { Name = name, Path = path };
            _workbooks.Add(workbook);
            return workbook;
        }

        public IEnumerator GetEnumerator() => _workbooks.GetEnumerator();
    }

    public class Workbook
    {
        public string Name { get; set; }
        /// <summary>The folder the workbook is saved in; empty while unsaved.</summary>
        public string Path { get; set; } = "";
        public Sheets Sheets { get; } = new();
        public CustomXMLParts CustomXMLParts { get; } = new();
    }

    public class Sheets : IEnumerable
    {
        private readonly List<Worksheet> _sheets = new();

        /// <summary>
        /// The new sheet takes the given name, unlike Excel's Sheets.Add, whose arguments place the
        /// sheet and set its type and count.
        /// </summary>
        public Worksheet Add(string name)
        {
            var sheet = new Worksheet(name);
            _sheets.Add(sheet);
            return sheet;
        }

        /// <summary>A sheet by name, or by its 1-based position.</summary>
        public object this[object index] => index is int i ? _sheets[i - 1] : _sheets.Single(s => s.Name == (string)index);

        public IEnumerator GetEnumerator() => _sheets.GetEnumerator();
    }

    public class Worksheet
    {
        internal readonly Dictionary<(int Row, int Column), Cell> Cells = new();
        internal readonly List<(int Row, int Column, int Rows, int Columns)> Merged = new();

        public Worksheet(string name)
        {
            Name = name;
            Range = new RangeAccessor(this);
        }

        public string Name { get; }

        /// <summary>Range["B3"] or Range["A1:C2"].</summary>
        public RangeAccessor Range { get; }

        internal Cell Cell(int row, int column) => Cells.TryGetValue((row, column), out var cell) ? cell : Cells[(row, column)] = new Cell();
    }

    public class RangeAccessor
    {
        private readonly Worksheet _sheet;

        internal RangeAccessor(Worksheet sheet) => _sheet = sheet;

        public Range this[string address]
        {
            get
            {
                var parts = address.Replace("$", "").Split(':');
                var (row, column) = Excel.Range.Parse(parts[0]);
                var (lastRow, lastColumn) = parts.Length > 1 ? Excel.Range.Parse(parts[1]) : (row, column);
                return new Range(_sheet, row, column, lastRow - row + 1, lastColumn - column + 1);
            }
        }
    }

    internal class Cell
    {
        public object Value;
        public Interior Interior = new();
        public Font Font = new();
        public Validation Validation = new();
    }

    public class Range
    {
        public Range(Worksheet worksheet, int row, int column, int rows = 1, int columns = 1)
        {
            Worksheet = worksheet;
            Row = row;
            Column = column;
            RowCount = rows;
            ColumnCount = columns;
        }

        public Worksheet Worksheet { get; }
        /// <summary>1-based.</summary>
        public int Row { get; }
        /// <summary>1-based.</summary>
        public int Column { get; }
        public int RowCount { get; }
        public int ColumnCount { get; }

        /// <summary>A single cell's value, or an object[,] for a block.</summary>
        public dynamic Value
        {
            get
            {
                if (RowCount == 1 && ColumnCount == 1) return Worksheet.Cells.TryGetValue((Row, Column), out var cell) ? cell.Value : null;
                // A block comes back 0-based here, unlike Excel, whose Value gives a 1-based
                // object[,].
                var values = new object[RowCount, ColumnCount];
                for (int r = 0; r < RowCount; r++)
                    for (int c = 0; c < ColumnCount; c++)
                        values[r, c] = Worksheet.Cells.TryGetValue((Row + r, Column + c), out var cell) ? cell.Value : null;
                return values;
            }
            set
            {
                for (int r = 0; r < RowCount; r++)
                    for (int c = 0; c < ColumnCount; c++)
                        Worksheet.Cell(Row + r, Column + c).Value = value is object[,] block ? block[r, c] : value;
            }
        }

        public Range get_Offset(int RowOffset, int ColumnOffset) => new(Worksheet, Row + RowOffset, Column + ColumnOffset, RowCount, ColumnCount);

        public void ClearContents() => Value = null;

        /// <summary>Merges the block into one merged area.</summary>
        public void Merge() => Worksheet.Merged.Add((Row, Column, RowCount, ColumnCount));

        public bool MergeCells => MergedArea() != null;

        public Range MergeArea => MergedArea() is { } m ? new Range(Worksheet, m.Row, m.Column, m.Rows, m.Columns) : this;

        private (int Row, int Column, int Rows, int Columns)? MergedArea() =>
            Worksheet.Merged.Cast<(int Row, int Column, int Rows, int Columns)?>()
                .FirstOrDefault(m => Row >= m!.Value.Row && Row < m.Value.Row + m.Value.Rows && Column >= m.Value.Column && Column < m.Value.Column + m.Value.Columns);

        /// <summary>
        /// Validation, Interior and Font reach only the range's top-left cell, so setting them on a
        /// block changes one cell, unlike Excel, which applies them to every cell of the range.
        /// </summary>
        public Validation Validation => Worksheet.Cell(Row, Column).Validation;
        public Interior Interior => Worksheet.Cell(Row, Column).Interior;
        public Font Font => Worksheet.Cell(Row, Column).Font;

        public string get_Address(bool RowAbsolute = true, bool ColumnAbsolute = true)
        {
            string Cell(int row, int column) => $"{(ColumnAbsolute ? "$" : "")}{ColumnName(column)}{(RowAbsolute ? "$" : "")}{row}";
            var first = Cell(Row, Column);
            return RowCount == 1 && ColumnCount == 1 ? first : first + ":" + Cell(Row + RowCount - 1, Column + ColumnCount - 1);
        }

        internal static string ColumnName(int column)
        {
            var name = "";
            for (; column > 0; column = (column - 1) / 26) name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        internal static (int Row, int Column) Parse(string address)
        {
            var match = Regex.Match(address.ToUpperInvariant(), "^([A-Z]+)([0-9]+)$");
            if (!match.Success) throw new ArgumentException($"Not a cell address: {address}");
            return (int.Parse(match.Groups[2].Value), match.Groups[1].Value.Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1));
        }
    }

    public class Interior
    {
        public object Color { get; set; }
    }

    public class Font
    {
        public object Bold { get; set; } = false;
    }

    /// <summary>A cell's data validation: for a list, the allowed values in Formula1.</summary>
    public class Validation
    {
        public XlDVType? Type { get; private set; }
        public string Formula1 { get; private set; }
        public bool IgnoreBlank { get; set; }
        public bool InCellDropdown { get; set; }

        public void Add(XlDVType Type, object AlertStyle, object Operator, object Formula1, object Formula2)
        {
            if (this.Type != null) throw new InvalidOperationException("The cell already has a validation");
            this.Type = Type;
            this.Formula1 = Formula1 as string;
        }

        public void Delete()
        {
            Type = null;
            Formula1 = null;
        }
    }

    public enum XlRgbColor
    {
        rgbAliceBlue = 16775408,
        rgbLightSteelBlue = 14599344,
    }

    public enum XlDVType
    {
        xlValidateList = 3,
    }

    public enum XlDVAlertStyle
    {
        xlValidAlertStop = 1,
    }

    public enum XlFormatConditionOperator
    {
        xlBetween = 1,
    }
}

namespace Microsoft.Office.Core
{
    using System.Xml;

    /// <summary>A workbook's custom XML parts.</summary>
    public class CustomXMLParts : IEnumerable
    {
        private readonly List<CustomXMLPart> _parts;

        public CustomXMLParts() => _parts = new();

        private CustomXMLParts(IEnumerable<CustomXMLPart> parts) => _parts = parts.ToList();

        public CustomXMLPart Add(string XML)
        {
            var part = new CustomXMLPart(XML, this);
            _parts.Add(part);
            return part;
        }

        public int Count => _parts.Count;

        public CustomXMLParts SelectByNamespace(string NamespaceURI) => new(_parts.Where(p => p.NamespaceURI == NamespaceURI));

        internal void Remove(CustomXMLPart part) => _parts.Remove(part);

        /// <summary>As Office's: Current is null when there is no part.</summary>
        public IEnumerator GetEnumerator() => new PartEnumerator(_parts);

        private class PartEnumerator(List<CustomXMLPart> parts) : IEnumerator
        {
            private int _index = -1;
            public object Current => _index >= 0 && _index < parts.Count ? parts[_index] : null;
            public bool MoveNext() => ++_index < parts.Count;
            public void Reset() => _index = -1;
        }
    }

    public class CustomXMLPart
    {
        private readonly XmlDocument _document = new();
        private readonly CustomXMLParts _owner;

        internal CustomXMLPart(string xml, CustomXMLParts owner)
        {
            _document.LoadXml(xml);
            _owner = owner;
            NamespaceManager = new CustomXMLPrefixMappings(_document.NameTable);
        }

        public bool BuiltIn => false;
        public string NamespaceURI => _document.DocumentElement!.NamespaceURI;
        public string XML => _document.OuterXml;
        public CustomXMLPrefixMappings NamespaceManager { get; }

        public void Delete() => _owner.Remove(this);

        public CustomXMLNode SelectSingleNode(string XPath) =>
            _document.SelectSingleNode(XPath, NamespaceManager.Manager) is { } node ? new CustomXMLNode(node.InnerText) : null;
    }

    public class CustomXMLPrefixMappings
    {
        internal readonly XmlNamespaceManager Manager;

        internal CustomXMLPrefixMappings(XmlNameTable names) => Manager = new XmlNamespaceManager(names);

        public void AddNamespace(string Prefix, string NamespaceURI) => Manager.AddNamespace(Prefix, NamespaceURI);
    }

    public class CustomXMLNode(string text)
    {
        public string Text { get; } = text;
    }
}
