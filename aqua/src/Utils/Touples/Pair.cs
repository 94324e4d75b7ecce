/*
 * Serializable generic value structs that group two to five values under the properties FieldK
 * through FieldO. Pair can also be built from a KeyValuePair and converted back into one. A
 * default instance holds the default value of each type.
 */
using System;
using System.Collections.Generic;

namespace aqua.Utils.Touples
{
    [Serializable]
    public struct Pair<K, L>
    {
        /// <summary>
        /// Calling this() sets the backing fields of the auto properties to their defaults first,
        /// which older C# requires before a struct constructor may call property setters. Each
        /// constructor below does the same.
        /// </summary>
        public Pair(K _K, L _L) : this()
        {
            FieldK = _K;
            FieldL = _L;
        }

        public Pair(KeyValuePair<K, L> _kvp) : this()
        {
            FieldK = _kvp.Key;
            FieldL = _kvp.Value;
        }

        public K FieldK { get; set; }

        public L FieldL { get; set; }

        /// <summary>
        /// Builds a new KeyValuePair from the current values, so later changes to the pair do not
        /// reach it.
        /// </summary>
        public KeyValuePair<K, L> AsKeyValuePair()
        {
            return new KeyValuePair<K, L>(FieldK, FieldL);
        }
    }

    [Serializable]
    public struct Triple<K, L, M>
    {
        /// <summary>
        /// Assigns the three values in order: the first argument becomes FieldK, the second FieldL,
        /// the third FieldM.
        /// </summary>
        public Triple(K _K, L _L, M _M) : this()
        {
            FieldK = _K;
            FieldL = _L;
            FieldM = _M;
        }

        public K FieldK { get; set; }

        public L FieldL { get; set; }

        public M FieldM { get; set; }
    }


    [Serializable]
    public struct Quadruple<K, L, M, N>
    {
        /// <summary>
        /// Assigns the four values in argument order to FieldK through FieldN.
        /// </summary>
        public Quadruple(K _K, L _L, M _M, N _N) : this()
        {
            FieldK = _K;
            FieldL = _L;
            FieldM = _M;
            FieldN = _N;
        }

        public K FieldK { get; set; }

        public L FieldL { get; set; }

        public M FieldM { get; set; }

        public N FieldN { get; set; }
    }


    [Serializable]
    public struct Quintuple<K, L, M, N, O>
    {
        /// <summary>
        /// Assigns the five values in argument order to FieldK through FieldO.
        /// </summary>
        public Quintuple(K _K, L _L, M _M, N _N, O _O) : this()
        {
            FieldK = _K;
            FieldL = _L;
            FieldM = _M;
            FieldN = _N;
            FieldO = _O;
        }

        public K FieldK { get; set; }

        public L FieldL { get; set; }

        public M FieldM { get; set; }

        public N FieldN { get; set; }

        public O FieldO { get; set; }
    }
}
