using System;

namespace aqua.DataAccess.Filtering.HQLGenerators
{
    /// <summary>
    /// A filter value that is compared in natural order ("A2" before "A10") rather than
    /// character by character; set by NaturalSortingVisitor, read by the dialect.
    /// </summary>
    [Serializable]
    public class NaturalSortingStringWrapper
    {
        public NaturalSortingStringWrapper(string _value)
        {
            Value = _value;
        }

        public string Value { get; private set; }

        public override string ToString()
        {
            return Value;
        }

        public override bool Equals(object obj)
        {
            var other = obj as NaturalSortingStringWrapper;
            return other != null && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }
    }
}
