using System;

namespace aqua.Dto.Import
{
    [Serializable]
    public class ImportError
    {
        /// <summary>One problem found while importing: where (sheet, row, column) and what.</summary>
        public virtual ImportErrorType Type { get; set; }
        public virtual int Row { get; set; }
        public virtual int Column { get; set; }
        public virtual string WorkSheetName { get; set; }
        public virtual string Value { get; set; }
        public virtual string FieldName { get; set; }
        public virtual string ImportKey { get; set; }
    }
}
