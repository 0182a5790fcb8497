// Stand-in for ProtoCore's associative AST (Dynamo's language engine, not served): the nodes that
// node models build, AstFactory's builders, and a small evaluator that runs them: identifiers,
// literals, lists, calls of the given functions and assignments.
using System.Collections;

namespace ProtoCore.AST.AssociativeAST
{
    public abstract class AssociativeNode
    {
        internal abstract object Evaluate(IDictionary<string, object> values);
    }

    public class IdentifierNode(string value) : AssociativeNode
    {
        public string Value { get; } = value;
        internal override object Evaluate(IDictionary<string, object> values) => values.TryGetValue(Value, out var v) ? v : null;
    }

    public class StringNode(string value) : AssociativeNode
    {
        public string Value { get; } = value;
        internal override object Evaluate(IDictionary<string, object> values) => Value;
    }

    public class IntNode(long value) : AssociativeNode
    {
        public long Value { get; } = value;
        internal override object Evaluate(IDictionary<string, object> values) => Value;
    }

    public class DoubleNode(double value) : AssociativeNode
    {
        public double Value { get; } = value;
        internal override object Evaluate(IDictionary<string, object> values) => Value;
    }

    public class NullNode : AssociativeNode
    {
        internal override object Evaluate(IDictionary<string, object> values) => null;
    }

    /// <summary>A list: evaluates to an ArrayList, as Dynamo hands lists to .NET code.</summary>
    public class ExprListNode(List<AssociativeNode> exprs) : AssociativeNode
    {
        public List<AssociativeNode> Exprs { get; } = exprs;
        internal override object Evaluate(IDictionary<string, object> values) => new ArrayList(Exprs.Select(e => e.Evaluate(values)).ToList());
    }

    /// <summary>A call of a .NET function with the arguments' values.</summary>
    public class FunctionCallNode(Delegate function, List<AssociativeNode> arguments) : AssociativeNode
    {
        public Delegate Function { get; } = function;
        public List<AssociativeNode> FormalArguments { get; } = arguments;

        internal override object Evaluate(IDictionary<string, object> values)
        {
            var parameters = Function.Method.GetParameters();
            var args = FormalArguments.Select((a, i) => Convert(a.Evaluate(values), parameters[i].ParameterType)).ToArray();
            try { return Function.DynamicInvoke(args); }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException!; }
        }

        private static object Convert(object value, Type type) =>
            value == null || type.IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    public enum Operator
    {
        assign,
    }

    /// <summary>
    /// The operator argument is dropped and every node assigns in this stub, unlike ProtoCore,
    /// which keeps it as Optr.
    /// </summary>
    public class BinaryExpressionNode(AssociativeNode left, AssociativeNode right, Operator optr = Operator.assign) : AssociativeNode
    {
        public AssociativeNode LeftNode { get; } = left;
        public AssociativeNode RightNode { get; } = right;

        /// <summary>Assigns the right side's value to the identifier on the left.</summary>
        internal override object Evaluate(IDictionary<string, object> values) => values[((IdentifierNode)LeftNode).Value] = RightNode.Evaluate(values);
    }

    public static class AstFactory
    {
        public static BinaryExpressionNode BuildAssignment(AssociativeNode lhs, AssociativeNode rhs) => new(lhs, rhs);
        public static NullNode BuildNullNode() => new();
        public static IdentifierNode BuildIdentifier(string name) => new(name);
        public static StringNode BuildStringNode(string value) => new(value);
        public static IntNode BuildIntNode(long value) => new(value);
        public static DoubleNode BuildDoubleNode(double value) => new(value);
        public static ExprListNode BuildExprList(List<AssociativeNode> nodes) => new(nodes);
        public static AssociativeNode BuildFunctionCall<T1, T2, TResult>(Func<T1, T2, TResult> func, List<AssociativeNode> arguments) => new FunctionCallNode(func, arguments);
        public static AssociativeNode BuildFunctionCall<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, TResult> func, List<AssociativeNode> arguments) => new FunctionCallNode(func, arguments);
    }
}

namespace VMDataBridge
{
    using ProtoCore.AST.AssociativeAST;

    /// <summary>Hands the values a node's AST computes back to the node, by the node's id.</summary>
    public class DataBridge
    {
        public static DataBridge Instance { get; } = new();
        private readonly Dictionary<string, Action<object>> _callbacks = new();

        public void RegisterCallback(string id, Action<object> callback) => _callbacks[id] = callback;

        public void UnregisterCallback(string id) => _callbacks.Remove(id);

        /// <summary>An AST that, when run, gives the input's value to the callback registered under id.</summary>
        public static AssociativeNode GenerateBridgeDataAst(string id, AssociativeNode input) =>
            AstFactory.BuildFunctionCall(new Func<string, object, object>(BridgeData), new List<AssociativeNode> { AstFactory.BuildStringNode(id), input });

        private static object BridgeData(string id, object data)
        {
            if (Instance._callbacks.TryGetValue(id, out var callback)) callback(data);
            return null;
        }
    }
}

namespace Autodesk.DesignScript.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class IsVisibleInDynamoLibraryAttribute(bool visible) : Attribute
    {
        public bool Visible { get; } = visible;
    }
}

namespace DesignScript.Builtin
{
    /// <summary>DesignScript's dictionary: string keys, in insertion order.</summary>
    public class Dictionary
    {
        private readonly List<KeyValuePair<string, object>> _items;

        private Dictionary(IEnumerable<KeyValuePair<string, object>> items) => _items = items.ToList();

        public static Dictionary ByKeysValues(IList<string> keys, IList<object> values) => new(keys.Zip(values, (k, v) => new KeyValuePair<string, object>(k, v)));

        public IEnumerable<string> Keys => _items.Select(i => i.Key);

        public object ValueAtKey(string key) => _items.FirstOrDefault(i => i.Key == key).Value;
    }
}
