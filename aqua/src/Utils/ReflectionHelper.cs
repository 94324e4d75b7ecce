using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace aqua.Utils
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// The value of a public instance property by name (dotted paths like "Sprint.Name" follow the
        /// chain); default(T) if the object is null, the property does not exist or the value is not a T.
        /// </summary>
        public static T SafeGetPropertyValue<T>(object _object, string _propertyName)
        {
            object current = _object;
            if (string.IsNullOrEmpty(_propertyName))
                return default(T);
            foreach (string name in _propertyName.Split('.'))
            {
                if (current == null)
                    return default(T);
                PropertyInfo property = current.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || property.GetIndexParameters().Length > 0)
                    return default(T);
                current = property.GetValue(current, null);
            }
            return current is T ? (T)current : default(T);
        }

        /// <summary>
        /// True while an exception is being thrown through the caller (e.g. in a Dispose called by a using
        /// block that is left by an exception).
        /// </summary>
        public static bool IsInException()
        {
            try
            {
                return Marshal.GetExceptionPointers() != IntPtr.Zero;
            }
            catch (NotImplementedException)
            {
                // runtimes without exception pointers (Mono) cannot tell
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }
    }
}
