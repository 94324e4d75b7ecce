// Small stand-in for the LaunchDarkly server SDK, written from the project's callers.
using System;
using System.Collections.Generic;

namespace LaunchDarkly.Sdk
{
    /// <summary>
    /// The kind of an evaluation context ("user", ...).
    /// </summary>
    [Serializable]
    public struct ContextKind : IEquatable<ContextKind>
    {
        private ContextKind(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static ContextKind Default
        {
            get { return new ContextKind("user"); }
        }

        public static ContextKind Of(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("A context kind must not be empty", nameof(value));
            return new ContextKind(value);
        }

        public bool Equals(ContextKind other)
        {
            return string.Equals(Value, other.Value, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is ContextKind other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// The subject a flag is evaluated for: a kind, a key, an optional name and custom attributes.
    /// </summary>
    [Serializable]
    public sealed class Context
    {
        private readonly Dictionary<string, LdValue> _attributes;

        internal Context(ContextKind kind, string key, string name, Dictionary<string, LdValue> attributes)
        {
            Kind = kind;
            Key = key;
            Name = name;
            _attributes = new Dictionary<string, LdValue>(attributes);
        }

        public ContextKind Kind { get; }

        public string Key { get; }

        public string Name { get; }

        public IEnumerable<string> OptionalAttributeNames
        {
            get { return _attributes.Keys; }
        }

        /// <summary>
        /// The value of an attribute ("key", "name", "kind" or a custom one); <see cref="LdValue.Null"/> if unset.
        /// </summary>
        public LdValue GetValue(string attributeName)
        {
            switch (attributeName)
            {
                case "key": return LdValue.Of(Key);
                case "name": return Name == null ? LdValue.Null : LdValue.Of(Name);
                case "kind": return LdValue.Of(Kind.Value);
            }
            LdValue value;
            return _attributes.TryGetValue(attributeName, out value) ? value : LdValue.Null;
        }

        public static ContextBuilder Builder(ContextKind kind, string key)
        {
            return new ContextBuilder(kind, key);
        }

        public static ContextBuilder Builder(string key)
        {
            return new ContextBuilder(ContextKind.Default, key);
        }
    }

    /// <summary>
    /// Builds a <see cref="Context"/>.
    /// </summary>
    public sealed class ContextBuilder
    {
        private readonly ContextKind _kind;
        private readonly string _key;
        private string _name;
        private readonly Dictionary<string, LdValue> _attributes = new Dictionary<string, LdValue>();

        internal ContextBuilder(ContextKind kind, string key)
        {
            _kind = kind;
            _key = key;
        }

        public ContextBuilder Name(string name)
        {
            _name = name;
            return this;
        }

        /// <summary>
        /// Sets a custom attribute (setting <see cref="LdValue.Null"/> removes it).
        /// </summary>
        public ContextBuilder Set(string attributeName, LdValue value)
        {
            if (value.IsNull)
                _attributes.Remove(attributeName);
            else
                _attributes[attributeName] = value;
            return this;
        }

        public Context Build()
        {
            return new Context(_kind, _key, _name, _attributes);
        }
    }
}
