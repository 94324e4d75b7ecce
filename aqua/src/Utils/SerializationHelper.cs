/*
 * Converts objects to and from binary form with BinaryFormatter, through either a file or a byte
 * array. The file methods run inside a StopwatchBlock given the class logger and a label naming
 * the path. Failures inside their try blocks are logged and come back as false or null instead of
 * being thrown. The plain byte-array pair catches and logs in the same way. The Safe pair runs the
 * same work through MemoryManagementHelper.OutOfMemoryExceptionRecoveryExecutor and has no catch
 * or logging of its own. Bytes written by a serialize method are read back by the matching
 * deserialize method.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

using System.IO;
using log4net;

namespace aqua.Utils
{
    public static class SerializationHelper
    {

        /// <summary>
        /// Used by the file and plain byte-array methods for timing labels and warnings.
        /// </summary>
        static ILog _Log = LogManager.GetLogger(typeof(SerializationHelper));

        /************************************************************/
        #region public static methods

        public static bool SerializeObjectToFile(object _obj, string _filePath)
        {
            // The using block disposes the StopwatchBlock on every exit path, including the return
            // from inside the try.
            using (StopwatchBlock sb = new StopwatchBlock(_Log, "Serialization to file " + _filePath))
            {
                Stream ms_write = null;
                try
                {
                    // FileMode.Create makes a new file or truncates an existing one at this path.
                    ms_write = File.Open(_filePath, FileMode.Create);
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(ms_write, _obj);
                    // Closing here flushes the file before true is returned; the Close in finally
                    // then runs on an already closed stream.
                    ms_write.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    _Log.Warn("Cannot serialize object to file: " + _filePath, ex);
                }
                finally
                {
                    // ms_write is still null only when File.Open failed, so there is nothing to
                    // close.
                    if (ms_write != null)
                    {
                        try { ms_write.Close(); } catch (Exception ex) { _Log.Warn("Cannot close stream: ", ex); }
                    }
                }
                // Reached only after the catch block has logged the failure.
                return false;
            }
        }

        public static object DeserializeObjectFromFile(string _filePath)
        {
            using (StopwatchBlock sb = new StopwatchBlock(_Log, "Deserialization from file " + _filePath))
            {
                Stream ms_read = null;

                try
                {
                    // A missing file yields null without a warning, the same result as a failed
                    // read.
                    if (!File.Exists(_filePath)) return null;

                    ms_read = File.Open(_filePath, FileMode.Open);
                    BinaryFormatter formatter = new BinaryFormatter();
                    object obj = formatter.Deserialize(ms_read);
                    ms_read.Close();
                    _Log.Info("Successfully deserialized objects from file: " + _filePath);
                    return obj;
                }
                catch
                {
                    _Log.Warn("Cannot deserialize object from file: " + _filePath);
                    return null;
                }
                finally
                {
                    if (ms_read != null)
                    {
                        try { ms_read.Close(); } catch (Exception ex) { _Log.Warn("Cannot close stream: ", ex); }
                    }
                }
            }
        }

        public static byte[] SerializeObjectToByteArray(object _obj)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // serialize
                    formatter.Serialize(ms, _obj);

                    // ToArray copies all written bytes regardless of the stream position, into a
                    // new array the caller owns.
                    return ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                _Log.Warn("Cannot serialize object", ex);
            }
            // Null marks failure, and the exception has already been logged as a warning.
            return null;
        }

        public static object DeserializeObjectFromByteArray(byte[] _array)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // A null array throws here inside the try and so also ends in a logged warning
                    // and null.
                    ms.Write(_array, 0, _array.Length);
                    // Set the position to the beginning of the stream.
                    ms.Seek(0, SeekOrigin.Begin);
                    // deserialize
                    BinaryFormatter formatter = new BinaryFormatter();
                    object obj = formatter.Deserialize(ms);

                    return obj;
                }
            }
            catch (Exception ex)
            {
                _Log.Warn("Cannot deserialize object", ex);
            }
            return null;
        }

        /// <summary>
        /// Result is set only inside the delegate, so it stays null unless the delegate reaches its
        /// assignment.
        /// </summary>
        public static byte[] SafeSerializeObjectToByteArray(object _obj)
        {
            byte[] result = null;
            MemoryManagementHelper.OutOfMemoryExceptionRecoveryExecutor(delegate()
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            BinaryFormatter formatter = new BinaryFormatter();
                            // serialize
                            formatter.Serialize(ms, _obj);
                            result = ms.ToArray();
                        }
                    }
            );
            return result;
        }

        public static object SafeDeserializeObjectFromByteArray(byte[] _array)
        {
            object result = null;
            // As in the serialize variant, result stays null unless Deserialize returns inside the
            // delegate.
            MemoryManagementHelper.OutOfMemoryExceptionRecoveryExecutor(delegate()
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Write leaves the position at the end of the data, which is why the
                        // stream must be rewound before Deserialize reads it.
                        ms.Write(_array, 0, _array.Length);
                        // Set the position to the beginning of the stream.
                        ms.Seek(0, SeekOrigin.Begin);
                        // deserialize
                        BinaryFormatter formatter = new BinaryFormatter();
                        result = formatter.Deserialize(ms);
                    }
                }
            );

            return result;
        }

        #endregion public static methods

    }
}
