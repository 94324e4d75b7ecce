/*
 * Pulls plain text out of a file through a COM IFilter. The filter is loaded for the file and its
 * chunks are walked in order. The text of each text chunk is read in buffers of up to 8192
 * characters, and a space is added after each chunk. Any exception is logged and makes the result
 * null. The COM object is released in every case.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using log4net;

namespace aqua.Utils.TextExtraction
{
    public class DocumentReader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DocumentReader));

        public static string ReadText(string fileName)
        {
            IFilter loadedFilter = null;

            try
            {
                loadedFilter = FilterLoader.LoadAndInitIFilter(fileName);

                var sb = new StringBuilder(8192);
                var finished = false;
                var inChunk = false;

                while (!finished)
                {
                    if (!inChunk)
                    {
                        // Non-text chunks leave inChunk false, so the next pass asks for another
                        // chunk instead of reading text.
                        var getChunkResult = loadedFilter.GetChunk(out var chunk);
                        if (getChunkResult == IFilterReturnCode.FILTER_E_END_OF_CHUNKS)
                        {
                            finished = true;
                        }

                        inChunk = IFilterReturnCode.SUCCESS == getChunkResult && 0 != (chunk.flags & CHUNKSTATE.CHUNK_TEXT);
                    }

                    if (inChunk)
                    {
                        // valueSize goes in as the buffer capacity and comes back as the number of
                        // characters written; for example, 8192 in and 300 out appends 300
                        // characters.
                        var valueSize = 8192u;
                        var sbuffer = new char[8192];
                        var getTextResult = loadedFilter.GetText(ref valueSize, sbuffer);
                        if (IFilterReturnCode.SUCCESS == getTextResult || IFilterReturnCode.FILTER_S_LAST_TEXT == getTextResult)
                        {
                            sb.Append(sbuffer, 0, (int)valueSize);
                        }

                        if (getTextResult == IFilterReturnCode.FILTER_S_LAST_TEXT || getTextResult == IFilterReturnCode.FILTER_E_NO_MORE_TEXT)
                        {
                            // Note: According to documentation, Filters are supposed to put this trailing space after each chunk anyway.
                            sb.Append(' ');
                            // FILTER_S_LAST_TEXT both delivers text and ends the chunk, so its
                            // text has already been appended above before reading switches back to
                            // GetChunk.
                            inChunk = false;
                        }
                    }
                }

                return sb.ToString();
            }
            catch (Exception _ex)
            {
                log.Error("Error while extracting text from file '" + fileName + "'", _ex);
                return null;
            }
            finally
            {
                if (loadedFilter is { })
                {
                    Marshal.ReleaseComObject(loadedFilter);
                }
            }
        }
    }
}
