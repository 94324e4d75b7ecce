using System;
using System.ComponentModel;
using Unity;
using System.Globalization;
using Unity.Lifetime;

namespace aqua.Utils.Unity
{
    /// <summary>
    /// Lets Unity configuration turn a URI string into a RemotingLifetimeManager for T.
    /// </summary>
    public class RemotingLifetimeManagerTypeConverter<T> : TypeConverter
    {
        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Object"></see> that represents the converted value.
        /// </returns>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param><param name="culture">The <see cref="T:System.Globalization.CultureInfo"></see> to use as the current culture.</param><param name="value">The <see cref="T:System.Object"></see> to convert.</param><exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // The value must be a string, the remote object URI, or the cast throws
            // InvalidCastException.
            string s = (string)value;
            return new RemotingLifetimeManager<T>(s);
        }
    }
}
