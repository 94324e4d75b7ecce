using System;
using aqua.Dto.Export;

namespace aqua.Dto.Import
{
    [Serializable]
    public class ImportSpecialFieldNameHolder : DisplayNameHolder
    {
        /// <summary>A column of the import sheet that is not a plain property (test step, enclosure, test job parts, ...).</summary>
        public virtual ImportSpecialFieldItemType Type { get; set; }
    }
}
