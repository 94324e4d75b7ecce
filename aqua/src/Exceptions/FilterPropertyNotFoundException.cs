using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// A filter refers to a property that does not exist.
    /// </summary>
    [Serializable]
    public class FilterPropertyNotFoundException : Exception
    {
        /// <param name="propertyName">the filter property that was looked for</param>
        public FilterPropertyNotFoundException(string propertyName) : base("Filter property not found: " + propertyName)
        {
        }


        protected FilterPropertyNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
