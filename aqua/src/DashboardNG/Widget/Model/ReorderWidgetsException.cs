using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace aqua.DashboardNG.Widget.Model
{
    /// <summary>
    /// A new order of dashboard widgets was refused; says why and which positions/widget ids are wrong.
    /// </summary>
    [Serializable]
    public class ReorderWidgetsException : Exception
    {
        public ReorderWidgetsExceptionType ExceptionType { get; private set; }

        /// <summary>
        /// The offending positions or widget ids (null if none apply).
        /// </summary>
        public IList<int> InvalidValues { get; private set; }

        public ReorderWidgetsException(ReorderWidgetsExceptionType _type, IList<int> _invalidValues)
            : base("The widgets cannot be reordered: " + _type + (_invalidValues == null ? "" : " (" + string.Join(", ", _invalidValues) + ")"))
        {
            ExceptionType = _type;
            InvalidValues = _invalidValues;
        }

        protected ReorderWidgetsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ExceptionType = (ReorderWidgetsExceptionType)info.GetValue(nameof(ExceptionType), typeof(ReorderWidgetsExceptionType));
            InvalidValues = (IList<int>)info.GetValue(nameof(InvalidValues), typeof(IList<int>));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ExceptionType), ExceptionType);
            info.AddValue(nameof(InvalidValues), InvalidValues);
        }
    }
}
