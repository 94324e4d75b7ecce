using System;
using System.Runtime.Serialization;

namespace aqua.DataAccess.Filtering.FilterTranslators
{
    /// <summary>
    /// A filter names fields that the project template does not offer for the object type.
    /// </summary>
    [Serializable]
    public class InvalidFilterException : Exception
    {
        public InvalidFilterException(string message, string filter) : base(message)
        {
            Filter = filter;
        }

        protected InvalidFilterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Filter = info.GetString("Filter");
        }

        /// <summary>The text of the rejected filter.</summary>
        public string Filter { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Filter", Filter);
        }
    }
}
