/*
 * Export file formats; implicit values are Xls = 0, Xlsx = 1 and Csv = 2.
 */
using System;

namespace aqua.Dto.Export
{
    [Serializable]
    public enum ExportImportFileFormat
    {
        Xls,
        Xlsx,
        Csv,
    }
}
