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

        public string SourceField { get; private set; }

        public string TargetField { get; private set; }
    }
}
