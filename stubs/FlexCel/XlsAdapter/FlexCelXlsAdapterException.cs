// Small stand-in for the TMS FlexCel library, written from this project's callers; the workbook itself is
// read and written by NPOI.
using System;
using System.Runtime.Serialization;

namespace FlexCel.XlsAdapter
{
    /// <summary>
    /// Raised when a workbook can't be read or written, for example a corrupted file.
    /// </summary>
    [Serializable]
    public class FlexCelXlsAdapterException : Exception
    {
        public FlexCelXlsAdapterException(string message)
            : base(message)
        {
        }

        public FlexCelXlsAdapterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FlexCelXlsAdapterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
