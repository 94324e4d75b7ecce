/*
 * Settings of an import or export run: project folder, optional recursion, culture, whether rich
 * text files and attachments are included, and per item type which items and columns apply. The
 * per-type list starts empty, not null.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Export
{
    [Serializable]
    public class ImportExportOptions
    {
        public virtual int ProjectId { get; set; }
        public virtual int FolderId { get; set; }
        public virtual bool Recursive { get; set; }
        public virtual string CultureName { get; set; }
        public virtual bool IncludeRtfFiles { get; set; }
        public virtual bool IncludeAttachments { get; set; }
        public virtual IList<ImportExportObjectTypeOptions> ImportExportObjectTypeOptions { get; set; } = new List<ImportExportObjectTypeOptions>();
    }
}
