using System;

namespace aqua.Utils.Touples
{
    /// <summary>
    /// Three values of different types, like <see cref="Triple{K,L,M}"/>; used as a named relation
    /// (e.g. from-alias, to-alias and the joined columns) by the data fetch.
    /// A mutable struct: setting a field on a copy leaves the stored value unchanged.
    /// </summary>
    [Serializable]
    public struct Trio<K, L, M>
    {
        public Trio(K _K, L _L, M _M) : this()
        {
            FieldK = _K;
            FieldL = _L;
            FieldM = _M;
        }

        public K FieldK { get; set; }

        public L FieldL { get; set; }

        public M FieldM { get; set; }
    }
}
