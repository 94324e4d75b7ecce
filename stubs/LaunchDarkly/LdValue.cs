// Small stand-in for the LaunchDarkly server SDK, written from the project's callers.
using System;

namespace LaunchDarkly.Sdk
{
    /// <summary>
    /// An attribute value of an evaluation context (null, bool or string are what the callers use).
    /// </summary>
    [Serializable]
    public struct LdValue : IEquatable<LdValue>
    {
        private readonly object _value;

        private LdValue(object value)
        {
            _value = value;
        }

        public static LdValue Null
        {
            get { return new LdValue(null); }
        }

        public static LdValue Of(string value)
        {
            return new LdValue(value);
        }

        public static LdValue Of(bool value)
        {
            return new LdValue(value);
        }

        public bool IsNull
        {
            get { return _value == null; }
        }

        public bool AsBool
        {
            get { return _value is bool b && b; }
        }

        /// <summary>
        /// A bool gives "true" or "false" here in this stub, unlike the LaunchDarkly SDK, whose
        /// AsString gives null for any value that is not a string.
        /// </summary>
        public string AsString
        {
            get { return _value as string ?? (_value == null ? null : Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant()); }
        }

        public bool Equals(LdValue other)
        {
            return Equals(_value, other._value);
        }

        public override bool Equals(object obj)
        {
            return obj is LdValue other && Equals(other);
        }

        public override int GetHashCode()
        {
            return _value == null ? 0 : _value.GetHashCode();
        }

        public override string ToString()
        {
            return _value == null ? "null" : AsString;
        }
    }
}
