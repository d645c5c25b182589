// Stand-in for ChromiumFX's remote V8 values (Chromium.Remote: CfrObject, CfrV8Value,
// CfrV8Accessor): a JavaScript value held in C# (undefined, null, bool, number, string, array,
// object, function). A function value stands for a page callback; calling it prints
// fn:name(<args as JSON>) through PageConsole.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using NetDimension.NanUI;

namespace Chromium.Remote
{
    /// <summary>An object living in a page's script context.</summary>
    public class CfrObject
    {
        private readonly CfrV8Context context = CfrV8Context.GetCurrentContext();

        /// <summary>The context the object was made in; Enter/Exit on it make it current for remote calls.</summary>
        public CfrV8Context CreateRemoteCallContext()
        {
            return context;
        }
    }

    /// <summary>Handles property access of objects made with CreateObject; the stand-in's objects keep their properties themselves.</summary>
    public class CfrV8Accessor
    {
    }

    /// <summary>
    /// A JavaScript value. Numbers are doubles as in V8 (IsInt/IsUint: a whole number in range);
    /// arrays and functions are objects too.
    /// </summary>
    public class CfrV8Value : CfrObject
    {
        private enum Kind { Undefined, Null, Bool, Number, String, Array, Object, Function }

        private readonly Kind kind;
        private readonly object value;
        private readonly List<CfrV8Value> items = new List<CfrV8Value>();
        private readonly Dictionary<string, CfrV8Value> properties = new Dictionary<string, CfrV8Value>();
        private readonly HashSet<string> readOnly = new HashSet<string>();

        private CfrV8Value(Kind kind, object value)
        {
            this.kind = kind;
            this.value = value;
        }

        /// <summary>undefined.</summary>
        public static CfrV8Value CreateUndefined() => new CfrV8Value(Kind.Undefined, null);

        /// <summary>null.</summary>
        public static CfrV8Value CreateNull() => new CfrV8Value(Kind.Null, null);

        /// <summary>A boolean.</summary>
        public static CfrV8Value CreateBool(bool value) => new CfrV8Value(Kind.Bool, value);

        /// <summary>A number from an int.</summary>
        public static CfrV8Value CreateInt(int value) => new CfrV8Value(Kind.Number, (double)value);

        /// <summary>A number from a uint.</summary>
        public static CfrV8Value CreateUint(uint value) => new CfrV8Value(Kind.Number, (double)value);

        /// <summary>A number.</summary>
        public static CfrV8Value CreateDouble(double value) => new CfrV8Value(Kind.Number, value);

        /// <summary>A string (null gives the empty string).</summary>
        public static CfrV8Value CreateString(string value) => new CfrV8Value(Kind.String, value ?? "");

        /// <summary>An array of length undefined items.</summary>
        public static CfrV8Value CreateArray(int length)
        {
            var array = new CfrV8Value(Kind.Array, null);
            array.items.AddRange(Enumerable.Range(0, length).Select(i => CreateUndefined()));
            return array;
        }

        /// <summary>An empty object.</summary>
        public static CfrV8Value CreateObject(CfrV8Accessor accessor) => new CfrV8Value(Kind.Object, null);

        /// <summary>The page callback function called name.</summary>
        internal static CfrV8Value CreateFunction(string name) => new CfrV8Value(Kind.Function, name);

        /// <summary>A string value.</summary>
        public static implicit operator CfrV8Value(string value) => CreateString(value);

        /// <summary>A number value.</summary>
        public static implicit operator CfrV8Value(int value) => CreateInt(value);

        /// <summary>A boolean value.</summary>
        public static implicit operator CfrV8Value(bool value) => CreateBool(value);

        /// <summary>True for undefined.</summary>
        public bool IsUndefined => kind == Kind.Undefined;

        /// <summary>True for null.</summary>
        public bool IsNull => kind == Kind.Null;

        /// <summary>True for a boolean.</summary>
        public bool IsBool => kind == Kind.Bool;

        /// <summary>True for a whole number within int.</summary>
        public bool IsInt => IsDouble && DoubleValue % 1 == 0 && DoubleValue >= int.MinValue && DoubleValue <= int.MaxValue;

        /// <summary>True for a whole number within uint.</summary>
        public bool IsUint => IsDouble && DoubleValue % 1 == 0 && DoubleValue >= 0 && DoubleValue <= uint.MaxValue;

        /// <summary>True for any number.</summary>
        public bool IsDouble => kind == Kind.Number;

        /// <summary>True for a string.</summary>
        public bool IsString => kind == Kind.String;

        /// <summary>True for an array.</summary>
        public bool IsArray => kind == Kind.Array;

        /// <summary>True for a function.</summary>
        public bool IsFunction => kind == Kind.Function;

        /// <summary>The boolean; false for other values.</summary>
        public bool BoolValue => IsBool && (bool)value;

        /// <summary>The number cut to an int; 0 for other values.</summary>
        public int IntValue => (int)DoubleValue;

        /// <summary>The number cut to a uint; 0 for other values.</summary>
        public uint UintValue => (uint)DoubleValue;

        /// <summary>The number; 0 for other values.</summary>
        public double DoubleValue => IsDouble ? (double)value : 0;

        /// <summary>The string; "" for other values.</summary>
        public string StringValue => IsString ? (string)value : "";

        /// <summary>The number of items of an array; 0 for other values.</summary>
        public int ArrayLength => items.Count;

        /// <summary>The array item at index; undefined when there is none.</summary>
        public CfrV8Value GetValue(int index)
        {
            return index >= 0 && index < items.Count ? items[index] : CreateUndefined();
        }

        /// <summary>The object's property key; undefined when there is none.</summary>
        public CfrV8Value GetValue(string key)
        {
            CfrV8Value property;
            return properties.TryGetValue(key, out property) ? property : CreateUndefined();
        }

        /// <summary>Sets the array item at index, growing the array as JavaScript does; false for other values.</summary>
        public bool SetValue(int index, CfrV8Value value)
        {
            if (!IsArray || index < 0)
            {
                return false;
            }
            while (items.Count <= index)
            {
                items.Add(CreateUndefined());
            }
            items[index] = value;
            return true;
        }

        /// <summary>Sets the object's property key; false for other values and for a read-only property.</summary>
        public bool SetValue(string key, CfrV8Value value, CfxV8PropertyAttribute attribute)
        {
            if (kind != Kind.Object || readOnly.Contains(key))
            {
                return false;
            }
            properties[key] = value;
            if (attribute.HasFlag(CfxV8PropertyAttribute.ReadOnly))
            {
                readOnly.Add(key);
            }
            return true;
        }

        /// <summary>True when the object has the property key.</summary>
        public bool HasValue(string key)
        {
            return properties.ContainsKey(key);
        }

        /// <summary>Calls the page callback: prints fn:name(arguments as JSON).</summary>
        public void ExecuteFunction(CfrV8Value thisObject, CfrV8Value[] arguments)
        {
            PageConsole.Print("fn:" + value + "(" + string.Join(",", arguments.Select(a => a.ToJson())) + ")");
        }

        /// <summary>The string value.</summary>
        public override string ToString()
        {
            return StringValue;
        }

        /// <summary>The value as JSON text; undefined stays undefined and a function is written fn:name.</summary>
        internal string ToJson()
        {
            switch (kind)
            {
                case Kind.Null: return "null";
                case Kind.Bool: return BoolValue ? "true" : "false";
                case Kind.Number: return DoubleValue.ToString("R", CultureInfo.InvariantCulture);
                case Kind.String: return Quote(StringValue);
                case Kind.Array: return "[" + string.Join(",", items.Select(i => i.ToJson())) + "]";
                case Kind.Object: return "{" + string.Join(",", properties.Select(p => Quote(p.Key) + ":" + p.Value.ToJson())) + "}";
                case Kind.Function: return "fn:" + value;
                default: return "undefined";
            }
        }

        private static string Quote(string text)
        {
            return "\"" + Regex.Replace(text, "[\"\\\\\\x00-\\x1f]", m =>
                m.Value == "\n" ? "\\n" : m.Value == "\r" ? "\\r" : m.Value == "\t" ? "\\t"
                : m.Value[0] < ' ' ? "\\u" + ((int)m.Value[0]).ToString("x4") : "\\" + m.Value) + "\"";
        }
    }
}
