using System;
using System.Collections.Generic;
using aqua.Dto.Attachments;

namespace aqua.Dto.Export
{
    [Serializable]
    public class ExportFile
    {
        public virtual byte[] FileData { get; set; }
        public virtual ExportImportFileFormat FileFormat { get; set; }
        public virtual ObjectType ObjectType { get; set; }
        public virtual IList<HostedFileInfo> Attachments { get; set; }
        public virtual bool NotAllObjectTypeExported { get; set; }
        /// <summary>Some cell text was cut because of the Excel cell size limit.</summary>
        public virtual bool ExcelCellSizeLimitCausesDataLost { get; set; }
    }
}
