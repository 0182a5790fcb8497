// Stand-in for Grasshopper's data (not served): paths, trees of items, the goo that wraps a value,
// and GH_IO's archive that components are saved to and read from.
using System.Collections;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>A branch's address, e.g. {0;1}.</summary>
    public class GH_Path(params int[] indices) : IComparable<GH_Path>
    {
        public int[] Indices { get; } = indices;

        public string ToString(bool includeBrackets) => includeBrackets ? "{" + string.Join(";", Indices) + "}" : string.Join(";", Indices);
        public override string ToString() => ToString(true);
        public override bool Equals(object obj) => obj is GH_Path other && Indices.SequenceEqual(other.Indices);
        public override int GetHashCode() => ToString().GetHashCode();

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Indices.Length, other.Indices.Length); i++)
                if (Indices[i] != other.Indices[i]) return Indices[i].CompareTo(other.Indices[i]);
            return Indices.Length.CompareTo(other.Indices.Length);
        }
    }

    public interface IGH_DataTree
    {
        IEnumerable<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
    }

    /// <summary>A tree of lists by path.</summary>
    public class DataTree<T> : IGH_DataTree
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new();

        public List<T> EnsurePath(GH_Path path) => _branches.TryGetValue(path, out var branch) ? branch : _branches[path] = new List<T>();
        public IEnumerable<GH_Path> Paths => _branches.Keys;
        public List<T> Branch(GH_Path path) => _branches[path];
        IList IGH_DataTree.get_Branch(GH_Path path) => Branch(path);
    }

    public interface IGH_Structure
    {
        IEnumerable<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        int DataCount { get; }
    }

    /// <summary>A parameter's data: goo in branches.</summary>
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly SortedDictionary<GH_Path, List<T>> _branches = new();

        public IEnumerable<GH_Path> Paths => _branches.Keys;
        public IList get_Branch(GH_Path path) => _branches[path];
        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => _branches.Values.SelectMany(b => b).Where(g => !skipNulls || g != null).Cast<IGH_Goo>();
        public int DataCount => _branches.Values.Sum(b => b.Count);
        public List<T> EnsurePath(GH_Path path) => _branches.TryGetValue(path, out var branch) ? branch : _branches[path] = new List<T>();
        public void Clear() => _branches.Clear();
    }
}

namespace Grasshopper.Kernel.Types
{
    using GH_IO.Serialization;

    public interface IGH_GooProxy { }

    public interface IGH_Goo
    {
        bool IsValid { get; }
        string IsValidWhyNot { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        IGH_GooProxy EmitProxy();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        public T Value { get; set; }
        public abstract bool IsValid { get; }
        public virtual string IsValidWhyNot => IsValid ? "" : "Invalid";
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public override abstract string ToString();
        public virtual IGH_GooProxy EmitProxy() => null;

        public virtual bool CastFrom(object source)
        {
            if (source is T value) { Value = value; return true; }
            return false;
        }

        public virtual bool CastTo<Q>(out Q target)
        {
            if (Value is Q q) { target = q; return true; }
            target = default;
            return false;
        }

        public virtual object ScriptVariable() => Value;
        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) => Value = value;
        public override bool IsValid => !double.IsNaN(Value);
        public override string TypeName => "Number";
        public override string TypeDescription => "A number";
        public override IGH_Goo Duplicate() => new GH_Number(Value);
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }
        public GH_String(string value) => Value = value;
        public override bool IsValid => Value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "A text";
        public override IGH_Goo Duplicate() => new GH_String(Value);
        public override string ToString() => Value;
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) => Value = value;
        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "True or false";
        public override IGH_Goo Duplicate() => new GH_Boolean(Value);
        public override string ToString() => Value.ToString();
    }

    /// <summary>Any other object.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) => Value = value;
        public override bool IsValid => Value != null;
        public override string TypeName => "Generic data";
        public override string TypeDescription => "Any object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(Value);
        public override string ToString() => Value?.ToString() ?? "";

        /// <summary>Wraps a value in the goo Grasshopper would give it.</summary>
        public static IGH_Goo Wrap(object value) => value switch
        {
            IGH_Goo goo => goo,
            double d => new GH_Number(d),
            int i => new GH_Number(i),
            string s => new GH_String(s),
            bool b => new GH_Boolean(b),
            _ => new GH_ObjectWrapper(value),
        };
    }
}

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetString(string itemName, string itemValue);
        void SetInt32(string itemName, int itemValue);
    }

    public interface GH_IReader
    {
        string GetString(string itemName);
        int GetInt32(string itemName);
        bool ItemExists(string itemName);
    }

    /// <summary>A saved object's items by name, as a .gh file holds them.</summary>
    public class GH_Archive : GH_IWriter, GH_IReader
    {
        /// <summary>
        /// Items are kept as a flat map from name to text, so SetInt32 stores the decimal string
        /// and GetInt32 parses it back; Grasshopper's archive nests items in chunks and stores
        /// typed values.
        /// </summary>
        private readonly Dictionary<string, string> _items = new();

        public void SetString(string itemName, string itemValue) => _items[itemName] = itemValue;
        public void SetInt32(string itemName, int itemValue) => _items[itemName] = itemValue.ToString();
        public string GetString(string itemName) => _items.TryGetValue(itemName, out var value) ? value : throw new KeyNotFoundException(itemName);
        public int GetInt32(string itemName) => int.Parse(GetString(itemName));
        public bool ItemExists(string itemName) => _items.ContainsKey(itemName);
    }
}
