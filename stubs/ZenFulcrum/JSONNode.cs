// Stands in for ZenFulcrum Embedded Browser's JSONNode: a JavaScript value passed to and from the page.
// Only what the callers use: a string converts to a node and back, Value is the value itself.
namespace ZenFulcrum.EmbeddedBrowser
{
    public class JSONNode
    {
        /// <summary>The value of an undefined (or missing) result.</summary>
        public static readonly JSONNode Invalid = new JSONNode(null, false);

        private readonly object _value;
        private readonly bool _valid;

        public JSONNode(object value) : this(value, true) { }
        private JSONNode(object value, bool valid) { _value = value; _valid = valid; }

        /// <summary>The value: a string, a number, a bool, or null.</summary>
        public object Value { get { return _value; } }

        public bool IsValid { get { return _valid; } }

        public static implicit operator JSONNode(string value)
        {
            return new JSONNode(value);
        }

        /// <summary>The string value; null for a node that is not a string.</summary>
        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node._value as string;
        }

        public override string ToString()
        {
            return _valid ? (_value == null ? "null" : _value.ToString()) : "undefined";
        }
    }
}
