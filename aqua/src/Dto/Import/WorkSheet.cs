/*
 * Describes one worksheet of an import file by sheet name and file name, and holds its cells as
 * row number mapped to cell values. The values dictionary starts empty under both constructors;
 * the parameterless one leaves the names null.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Import
{
    [Serializable]
    public class WorkSheet
    {
        public WorkSheet() { }

        public WorkSheet(string _name, string _fileName)
        {
            Name = _name;
            FileName = _fileName;
        }

        public virtual string Name { get; set; }
        public virtual string FileName { get; set; }
        /// <summary>Row number -> cell values of the row.</summary>
        public virtual Dictionary<int, List<object>> WorkSheetValues { get; set; } = new Dictionary<int, List<object>>();
    }
}
