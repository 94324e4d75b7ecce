/*
 * Carries the names of the source and target field whose conversion to another project's template
 * failed, and puts both names into the message. The serialization constructor and GetObjectData
 * store and restore both names, so they survive a serialization round trip.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.BusinessLogic.ServerSide.CrossProject
{
    /// <summary>
    /// A field of an item could not be converted to the target project's template.
    /// </summary>
    [Serializable]
    public class CrossProjectConversionFailedException : Exception
    {
        public CrossProjectConversionFailedException(string _sourceField, string _targetField)
            : base(string.Format("Field '{0}' could not be converted to '{1}' of the target project", _sourceField, _targetField))
        {
            SourceField = _sourceField;
            TargetField = _targetField;
        }

        /// <summary>
        /// Reads the names under the same keys that GetObjectData writes, so the keys in both
        /// places must stay equal.
        /// </summary>
        protected CrossProjectConversionFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            SourceField = info.GetString(nameof(SourceField));
            TargetField = info.GetString(nameof(TargetField));
        }

        public string SourceField { get; private set; }

        public string TargetField { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Calls the base first, so the message and other exception data are stored along with
            // the names.
            base.GetObjectData(info, context);
            info.AddValue(nameof(SourceField), SourceField);
            info.AddValue(nameof(TargetField), TargetField);
        }
    }
}
