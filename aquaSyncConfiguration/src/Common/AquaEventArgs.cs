/*
 * Carries one value of any type through an event; it is set once at construction and read back
 * through Value.
 */
using System;

namespace aquaSyncConfiguration.Common
{
    public class AquaEventArgs<T> : EventArgs
    {
        private readonly T value;

        public AquaEventArgs(T _value)
        {
            value = _value;
        }

        public T Value
        {
            get
            {
                return value;
            }
        }
    }
}
