// Stand-in for Excel-DNA's integration library (not served): the add-in interface, the function
// and argument attributes, registration, the caller and sheet-name queries, Excel's special values
// and the async helpers, with the members the Excel add-in (010) calls. Registered functions are
// held for ExcelHost, which plays Excel's part.
using System.Reflection;
using Microsoft.Office.Interop.Excel;

namespace ExcelDna.Integration
{
    public interface IExcelAddIn
    {
        void AutoOpen();
        void AutoClose();
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Delegate)]
    public class ExcelFunctionAttribute : Attribute
    {
        public ExcelFunctionAttribute() { }
        public ExcelFunctionAttribute(string description) => Description = description;
        public string Name { get; set; }
        public string Description { get; set; }
        public string HelpTopic { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class ExcelArgumentAttribute : Attribute
    {
        public ExcelArgumentAttribute() { }
        public ExcelArgumentAttribute(string description) => Description = description;
        /// <summary>When true, a cell argument arrives as an ExcelReference rather than its value.</summary>
        public bool AllowReference { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public static class ExcelIntegration
    {
        internal static readonly Dictionary<string, (Delegate Function, List<object> Arguments)> Functions = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Registers each delegate under the name its ExcelFunctionAttribute gives.</summary>
        public static void RegisterDelegates(List<Delegate> delegates, List<object> methodAttributes, List<List<object>> argumentAttributes)
        {
            for (int i = 0; i < delegates.Count; i++)
                Functions[((ExcelFunctionAttribute)methodAttributes[i]).Name ?? delegates[i].Method.Name] = (delegates[i], argumentAttributes[i]);
        }

        internal static void RegisterMethods(Assembly assembly)
        {
            Type[] types;
            // types whose base is out of reach here (WPF windows) are passed over
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray()!; }
            foreach (var method in types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static)))
                if (method.GetCustomAttribute<ExcelFunctionAttribute>() is { } attribute)
                    Functions[attribute.Name ?? method.Name] = (Delegate.CreateDelegate(
                        System.Linq.Expressions.Expression.GetDelegateType(method.GetParameters().Select(p => p.ParameterType).Append(method.ReturnType).ToArray()), method),
                        method.GetParameters().Select(p => (object)p.GetCustomAttribute<ExcelArgumentAttribute>()).ToList());
        }
    }

    public static class XlCall
    {
        public const int xlfCaller = 89;
        public const int xlSheetNm = 0x4000 | 100;

        /// <summary>xlfCaller: the calling cell; xlSheetNm: "[book]sheet" of a reference.</summary>
        public static object Excel(int xlFunction, params object[] parameters) => xlFunction switch
        {
            xlfCaller => ExcelHost.Caller == null ? ExcelError.ExcelErrorRef : new ExcelReference(ExcelHost.Caller),
            xlSheetNm => parameters[0] is ExcelReference reference ? $"[{reference.Workbook.Name}]{reference.Range.Worksheet.Name}" : ExcelError.ExcelErrorValue,
            _ => throw new NotSupportedException($"XlCall {xlFunction}"),
        };
    }

    /// <summary>A reference to a block of cells; rows and columns are 0-based.</summary>
    public class ExcelReference
    {
        internal readonly Microsoft.Office.Interop.Excel.Range Range;
        internal readonly Workbook Workbook;

        public ExcelReference(Microsoft.Office.Interop.Excel.Range range)
        {
            Range = range;
            Workbook = ((Application)ExcelDnaUtil.Application).Workbooks.Cast<Workbook>().First(w => w.Sheets.Cast<Worksheet>().Contains(range.Worksheet));
        }

        public int RowFirst => Range.Row - 1;
        public int ColumnFirst => Range.Column - 1;

        /// <summary>The value as a function argument: ExcelEmpty for an empty cell, object[,] for a block.</summary>
        public object GetValue()
        {
            object value = Range.Value;
            if (value is object[,] block)
            {
                for (int r = 0; r < block.GetLength(0); r++)
                    for (int c = 0; c < block.GetLength(1); c++)
                        block[r, c] ??= ExcelEmpty.Value;
                return block;
            }
            return value ?? ExcelEmpty.Value;
        }
    }

    public sealed class ExcelEmpty
    {
        public static readonly ExcelEmpty Value = new();
        private ExcelEmpty() { }
    }

    public sealed class ExcelMissing
    {
        public static readonly ExcelMissing Value = new();
        private ExcelMissing() { }
    }

    public enum ExcelError
    {
        ExcelErrorNull = 0,
        ExcelErrorDiv0 = 7,
        ExcelErrorValue = 15,
        ExcelErrorRef = 23,
        ExcelErrorName = 29,
        ExcelErrorNum = 36,
        ExcelErrorNA = 42,
        ExcelErrorGettingData = 43,
    }

    public delegate void ExcelAction();
    public delegate object ExcelFunc();

    public static class ExcelAsyncUtil
    {
        /// <summary>Runs the macro work once the current function has returned, as Excel does.</summary>
        public static void QueueAsMacro(ExcelAction action) => ExcelHost.Macros.Enqueue(action);

        /// <summary>Runs the work and gives its result; Excel would show #N/A until it is done.</summary>
        public static object Run(string callerFunctionName, object callerParameters, ExcelFunc asyncFunc) => asyncFunc();
    }

    public static class ExcelDnaUtil
    {
        public static object Application => ExcelHost.Application;
    }

    /// <summary>
    /// Excel's part: loads an add-in (its [ExcelFunction] methods, then AutoOpen) and calculates a
    /// cell's formula, i.e. calls a registered function by name with the caller set.
    /// </summary>
    public static class ExcelHost
    {
        public static Application Application { get; } = new();
        internal static Microsoft.Office.Interop.Excel.Range Caller;
        internal static readonly Queue<ExcelAction> Macros = new();

        public static void Load(IExcelAddIn addIn)
        {
            ExcelIntegration.RegisterMethods(addIn.GetType().Assembly);
            addIn.AutoOpen();
        }

        /// <summary>
        /// Calculates =name(arguments) in the caller cell, as Excel does. An argument that is a Range is a cell
        /// reference: the function gets an ExcelReference where its argument allows references,
        /// else the cell's value. Missing arguments are ExcelMissing. The result is written to the
        /// cell, then queued macros run; a failing macro is reported, as Excel-DNA logs it.
        /// </summary>
        public static object Calculate(Microsoft.Office.Interop.Excel.Range caller, string name, params object[] arguments)
        {
            var (function, attributes) = ExcelIntegration.Functions[name];
            var parameters = function.GetType().GetMethod("Invoke")!.GetParameters();
            var args = parameters.Select((p, i) =>
            {
                var value = i >= arguments.Length || arguments[i] == null ? ExcelMissing.Value
                    : arguments[i] is Microsoft.Office.Interop.Excel.Range cell
                        ? ((attributes.ElementAtOrDefault(i) as ExcelArgumentAttribute)?.AllowReference == true ? new ExcelReference(cell) : new ExcelReference(cell).GetValue())
                        : arguments[i];
                // typed parameters get Excel-DNA's conversions: missing is the default, "" for text
                if (p.ParameterType == typeof(object)) return value;
                if (p.ParameterType == typeof(object[])) return value is object[,] block ? block.Cast<object>().ToArray() : value as object[] ?? new[] { value };
                if (value is ExcelMissing or ExcelEmpty) return p.HasDefaultValue ? p.DefaultValue : p.ParameterType == typeof(string) ? "" : Activator.CreateInstance(p.ParameterType);
                return Convert.ChangeType(value, p.ParameterType, System.Globalization.CultureInfo.InvariantCulture);
            }).ToArray();
            Caller = caller;
            object result;
            // as Excel-DNA does, an exception the function lets out shows as #VALUE!
            try { result = function.DynamicInvoke(args); }
            catch (TargetInvocationException) { result = ExcelError.ExcelErrorValue; }
            finally { Caller = null; }
            caller.Value = result is object[,] block ? block[0, 0] : result;
            while (Macros.TryDequeue(out var macro))
            {
                try { macro(); }
                catch (Exception e) { Console.Error.WriteLine($"Macro failed: {e.Message}"); }
            }
            return result;
        }
    }
}

namespace ExcelDna.Integration.CustomUI
{
    public interface IRibbonControl
    {
        string Id { get; }
    }

    public abstract class ExcelRibbon
    {
        public virtual string GetCustomUI(string RibbonID) => null;

        public virtual void OnBeginShutdown(ref Array custom) { }
    }
}

namespace ExcelDna.Registration
{
    public class MapArrayFunctionRegistration
    {
        public enum Orientation
        {
            /// <summary>Items side by side: one row.</summary>
            AsColumns,
            /// <summary>Items one under another: one column.</summary>
            AsRows,
        }
    }

    public static class ArrayExtensions
    {
        public static object[,] ToArray2D<T>(this IEnumerable<T> input, MapArrayFunctionRegistration.Orientation orientation, Func<object, object> itemConverter = null)
        {
            var items = input.Select(i => itemConverter == null ? (object)i : itemConverter(i)).ToList();
            var result = orientation == MapArrayFunctionRegistration.Orientation.AsColumns ? new object[1, items.Count] : new object[items.Count, 1];
            for (int i = 0; i < items.Count; i++)
                if (orientation == MapArrayFunctionRegistration.Orientation.AsColumns) result[0, i] = items[i];
                else result[i, 0] = items[i];
            return result;
        }
    }
}

namespace ExcelDna.IntelliSense
{
    /// <summary>Excel-DNA's IntelliSense server shows function help in Excel's UI: nothing to show here.</summary>
    public static class IntelliSenseServer
    {
        public static void Install() { }
        public static void Uninstall() { }
    }
}
