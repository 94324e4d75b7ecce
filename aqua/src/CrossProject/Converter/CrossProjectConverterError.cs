using System;

namespace aqua.CrossProject.Converter
{
    /// <summary>
    /// A field value that could not be converted to the target project (source field and the target field it
    /// should have gone to).
    /// </summary>
    [Serializable]
    public class CrossProjectConverterError
    {
        public CrossProjectConverterError(string _sourceField, string _targetField)
        {
            SourceField = _sourceField;
            TargetField = _targetField;
        }

        /// <summary>
        /// An error with the exception that stands for it (the server rethrows it to stop a move or copy).
        /// </summary>
        public CrossProjectConverterError(string _sourceField, string _targetField, Exception _innerException)
            : this(_sourceField, _targetField)
        {
            InnerException = _innerException;
        }

        public string SourceField { get; private set; }

        public string TargetField { get; private set; }

        /// <summary>
        /// The exception that stands for the error, or null.
        /// </summary>
        public Exception InnerException { get; private set; }
    }
}
