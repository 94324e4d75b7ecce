/*
 * Declares the interop types for the Windows indexing filter API (its HRESULT codes, chunk and
 * init flags, and the structures GetChunk fills) and a loader for it.
 * FilterLoader.LoadAndInitIFilter asks query.dll for the filter registered for a file path and
 * wraps the returned IUnknown pointer as an IFilter. It then releases the raw pointer and
 * initializes the filter. The filter it returns is ready for GetChunk and GetText calls; any
 * failure along the way throws InvalidOperationException instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace aqua.Utils.TextExtraction
{
    /// <summary>
    /// Results of the IFilter methods (HRESULTs of the Windows indexing filter API).
    /// </summary>
    public enum IFilterReturnCode : uint
    {
        /// <summary>
        /// The uint underlying type lets HRESULTs with the high bit set be declared directly. Codes
        /// starting 0x8 are failures, while those starting 0x0004 are success or warning codes that
        /// still carry information.
        /// </summary>
        SUCCESS = 0,
        E_ACCESSDENIED = 0x80070005,
        E_HANDLE = 0x80070006,
        E_INVALIDARG = 0x80070057,
        E_OUTOFMEMORY = 0x8007000E,
        E_NOTIMPL = 0x80004001,
        E_FAIL = 0x80000008,
        FILTER_E_PASSWORD = 0x8004170B,
        FILTER_E_UNKNOWNFORMAT = 0x8004170C,
        FILTER_E_NO_TEXT = 0x80041705,
        FILTER_E_NO_VALUES = 0x80041706,
        FILTER_E_END_OF_CHUNKS = 0x80041700,
        FILTER_E_NO_MORE_TEXT = 0x80041701,
        FILTER_E_NO_MORE_VALUES = 0x80041702,
        FILTER_E_ACCESS = 0x80041703,
        FILTER_W_MONIKER_CLIPPED = 0x00041704,
        FILTER_E_EMBEDDING_UNAVAILABLE = 0x80041707,
        FILTER_E_LINK_UNAVAILABLE = 0x80041708,
        FILTER_S_LAST_TEXT = 0x00041709,
        FILTER_S_LAST_VALUES = 0x0004170A
    }

    /// <summary>
    /// Whether a chunk holds text or a property value.
    /// </summary>
    [Flags]
    public enum CHUNKSTATE
    {
        CHUNK_TEXT = 0x1,
        CHUNK_VALUE = 0x2,
        CHUNK_FILTER_OWNED_VALUE = 0x4
    }

    public enum CHUNK_BREAKTYPE
    {
        CHUNK_NO_BREAK = 0,
        CHUNK_EOW = 1,
        CHUNK_EOS = 2,
        CHUNK_EOP = 3,
        CHUNK_EOC = 4
    }

    [Flags]
    public enum IFILTER_INIT : uint
    {
        NONE = 0,
        CANON_PARAGRAPHS = 1,
        HARD_LINE_BREAKS = 2,
        CANON_HYPHENS = 4,
        CANON_SPACES = 8,
        APPLY_INDEX_ATTRIBUTES = 16,
        APPLY_CRAWL_ATTRIBUTES = 256,
        APPLY_OTHER_ATTRIBUTES = 32,
        INDEXING_ONLY = 64,
        SEARCH_LINKS = 128,
        FILTER_OWNED_VALUE_OK = 512
    }

    [Flags]
    public enum IFILTER_FLAGS
    {
        IFILTER_FLAGS_OLE_PROPERTIES = 1
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FULLPROPSPEC
    {
        public Guid guidPropSet;
        public PROPSPEC psProperty;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PROPSPEC
    {
        public uint ulKind;
        public IntPtr propid;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FILTERREGION
    {
        public uint idChunk;
        public uint cwcStart;
        public uint cwcExtent;
    }

    /// <summary>
    /// Describes the current chunk (see IFilter::GetChunk).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct STAT_CHUNK
    {
        public uint idChunk;
        /// <summary>
        /// U4 keeps each enum a four-byte field, so the struct's sequential layout matches the
        /// native STAT_CHUNK.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)] public CHUNK_BREAKTYPE breakType;
        [MarshalAs(UnmanagedType.U4)] public CHUNKSTATE flags;
        public uint locale;
        public FULLPROPSPEC attribute;
        public uint idChunkSource;
        public uint cwcStartSource;
        public uint cwcLenSource;
    }

    /// <summary>
    /// The Windows indexing filter COM interface that extracts the text of a document.
    /// </summary>
    [ComImport, Guid("89BCB740-6119-101A-BCB7-00DD010655AF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilter
    {
        /// <summary>
        /// PreserveSig hands the HRESULT back as an IFilterReturnCode instead of turning it into an
        /// exception, so callers can test for codes such as FILTER_E_END_OF_CHUNKS.
        /// </summary>
        [PreserveSig]
        IFilterReturnCode Init(IFILTER_INIT grfFlags, uint cAttributes, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] FULLPROPSPEC[] aAttributes, ref IFILTER_FLAGS pdwFlags);

        [PreserveSig]
        IFilterReturnCode GetChunk(out STAT_CHUNK pStat);

        /// <summary>
        /// pcwcBuffer goes in as the capacity of awcBuffer in characters and comes back as the
        /// number of characters written.
        /// </summary>
        [PreserveSig]
        IFilterReturnCode GetText(ref uint pcwcBuffer, [Out, MarshalAs(UnmanagedType.LPArray)] char[] awcBuffer);

        [PreserveSig]
        IFilterReturnCode GetValue(ref IntPtr ppPropValue);

        [PreserveSig]
        IFilterReturnCode BindRegion(ref FILTERREGION origPos, ref Guid riid, ref object ppunk);
    }

    /// <summary>
    /// Loads the IFilter registered for a file's type (query.dll, Windows only).
    /// </summary>
    public static class FilterLoader
    {
        /// <summary>
        /// The int result is an HRESULT, and 0 means success.
        /// </summary>
        [DllImport("query.dll", CharSet = CharSet.Unicode)]
        private static extern int LoadIFilter(string pwcsPath, [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, ref IntPtr ppIUnk);

        /// <summary>
        /// Loads and initializes the filter for the file.
        /// </summary>
        /// <exception cref="InvalidOperationException">if no filter could be loaded or initialized</exception>
        public static IFilter LoadAndInitIFilter(string fileName)
        {
            IntPtr unknown = IntPtr.Zero;
            int result = LoadIFilter(fileName, null, ref unknown);
            // Either a failing HRESULT or a null pointer means no filter was obtained. The message
            // shows the code as eight hex digits.
            if (result != 0 || unknown == IntPtr.Zero)
                throw new InvalidOperationException(string.Format("No IFilter for '{0}' (0x{1:X8})", fileName, result));

            IFilter filter;
            try
            {
                // The runtime callable wrapper takes its own reference to the COM object, so the
                // reference handed out by LoadIFilter is no longer needed.
                filter = (IFilter)Marshal.GetObjectForIUnknown(unknown);
            }
            finally
            {
                // This runs in finally, so the raw reference is released even if the cast to
                // IFilter throws.
                Marshal.Release(unknown);
            }

            IFILTER_FLAGS flags = 0;
            // The canonicalizing flags make the filter report paragraphs, hyphens and spaces in a
            // uniform form and keep hard line breaks.
            IFILTER_INIT init = IFILTER_INIT.CANON_HYPHENS | IFILTER_INIT.CANON_PARAGRAPHS | IFILTER_INIT.CANON_SPACES |
                                IFILTER_INIT.APPLY_INDEX_ATTRIBUTES | IFILTER_INIT.HARD_LINE_BREAKS | IFILTER_INIT.FILTER_OWNED_VALUE_OK;
            // No attribute list is passed: the count is 0 and the array is null.
            IFilterReturnCode initResult = filter.Init(init, 0, null, ref flags);
            if (initResult != IFilterReturnCode.SUCCESS)
            {
                // The wrapper is released before throwing, because the caller never receives a
                // filter that could not be initialized.
                Marshal.ReleaseComObject(filter);
                throw new InvalidOperationException(string.Format("IFilter for '{0}' could not be initialized: {1}", fileName, initResult));
            }
            return filter;
        }
    }
}
