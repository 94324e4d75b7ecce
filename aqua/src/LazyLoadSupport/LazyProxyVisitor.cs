using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using NHibernate.Proxy;

namespace aqua.LazyLoadSupport
{
    /// <summary>
    /// Walks an object graph (public properties, lists, dictionaries) and hands every lazy-load proxy it finds to a
    /// handler. Proxies whose object is already loaded are replaced by that object in writable properties and in
    /// lists, so the graph can leave the session (e.g. be cached or sent over remoting).
    /// </summary>
    public class LazyProxyVisitor
    {
        private readonly Action<object> _proxyFoundHandler;
        private readonly HashSet<object> _visited = new HashSet<object>(ReferenceEqualityComparer.Instance);

        public LazyProxyVisitor(Action<object> _proxyFoundHandler)
        {
            this._proxyFoundHandler = _proxyFoundHandler;
        }

        /// <summary>
        /// Visits the graph below <paramref name="_root"/> (each object once).
        /// </summary>
        public void Visit(object _root)
        {
            VisitObject(_root);
        }

        private static bool IsProxy(object _value)
        {
            return _value is ILazyLoadProxy || _value is INHibernateProxy;
        }

        /// <summary>
        /// The loaded object behind a proxy, or null if it is not loaded.
        /// </summary>
        private static object GetLoadedImplementation(object _proxy)
        {
            var nhProxy = _proxy as INHibernateProxy;
            if (nhProxy?.HibernateLazyInitializer != null && !nhProxy.HibernateLazyInitializer.IsUninitialized)
                return nhProxy.HibernateLazyInitializer.GetImplementation();
            return null;
        }

        /// <summary>
        /// Reports a proxy and returns what should stand in its place (the loaded object or the proxy itself).
        /// </summary>
        private object HandleProxy(object _proxy)
        {
            _proxyFoundHandler?.Invoke(_proxy);
            return GetLoadedImplementation(_proxy) ?? _proxy;
        }

        private static bool IsLeaf(Type _type)
        {
            return _type.IsPrimitive || _type.IsEnum || _type == typeof(string) || _type == typeof(decimal) ||
                   _type == typeof(DateTime) || _type == typeof(TimeSpan) || _type == typeof(Guid) || _type == typeof(byte[]) ||
                   _type.Namespace != null && _type.Namespace.StartsWith("System.Reflection", StringComparison.Ordinal);
        }

        private void VisitObject(object _object)
        {
            if (_object == null || IsLeaf(_object.GetType()) || !_visited.Add(_object))
                return;

            if (_object is IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    VisitValue(entry.Key);
                    VisitValue(entry.Value);
                }
                return;
            }
            if (_object is IList list)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    object item = list[i];
                    if (IsProxy(item))
                    {
                        object replacement = HandleProxy(item);
                        if (!ReferenceEquals(replacement, item) && !list.IsReadOnly)
                            list[i] = replacement;
                        item = replacement;
                    }
                    VisitObject(item);
                }
                return;
            }
            if (_object is IEnumerable enumerable)
            {
                foreach (object item in enumerable)
                    VisitValue(item);
                return;
            }

            foreach (PropertyInfo property in _object.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0 || IsLeaf(property.PropertyType))
                    continue;
                object value;
                try
                {
                    value = property.GetValue(_object, null);
                }
                catch (TargetInvocationException)
                {
                    continue;
                }
                if (IsProxy(value))
                {
                    object replacement = HandleProxy(value);
                    if (!ReferenceEquals(replacement, value) && property.CanWrite && property.GetSetMethod() != null)
                        property.SetValue(_object, replacement, null);
                    value = replacement;
                }
                VisitObject(value);
            }
        }

        private void VisitValue(object _value)
        {
            VisitObject(IsProxy(_value) ? HandleProxy(_value) : _value);
        }

        private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
