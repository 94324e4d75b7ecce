/*
 * Stores a message object in a queue row as binary-serialized bytes, with its sender, receiver,
 * status, assignee, insert time and retry count. Setting ContentAsObject fills Content,
 * ContentType and KeyId in one step, so the three stay consistent. Reading it deserializes Content
 * again each time, so each read returns a new object, and changes to that object are lost unless
 * it is assigned back.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using aqua.Dto.ProcessEngine.AgentServer;

namespace aqua.Dto.ProcessEngine.Queue
{
    [Serializable]
    public class ProcessEngineQueueEntry
    {
        /// <summary>
        /// A message between server and agents, kept in a database queue. The content object is stored
        /// binary-serialized; ContentType holds its type name and KeyId the process element execution
        /// it is about.
        /// </summary>
        protected ProcessEngineQueueEntry() { }

        protected ProcessEngineQueueEntry(string _sender, string _receiver, ProcessEngineQueueStatus _status, string _assignedId, object _content)
        {
            Sender = _sender;
            Receiver = _receiver;
            Status = _status;
            AssignedId = _assignedId;
            InsertDate = DateTime.Now;
            // The content is set last, after the other fields, so the constructor's arguments
            // fully define the entry; Retries starts at 0.
            ContentAsObject = _content;
        }

        public virtual int Id { get; set; }
        public virtual string Sender { get; set; }
        public virtual string Receiver { get; set; }
        public virtual ProcessEngineQueueStatus Status { get; set; }
        /// <summary>Who is processing the entry.</summary>
        public virtual string AssignedId { get; set; }
        public virtual DateTime InsertDate { get; set; }
        public virtual int Retries { get; set; }
        public virtual string ContentType { get; set; }
        public virtual int KeyId { get; set; }
        public virtual byte[] Content { get; set; }

        public virtual object ContentAsObject
        {
            get
            {
                // Null or empty bytes read back as no content instead of causing a deserializer
                // error.
                if (Content == null || Content.Length == 0)
                {
                    return null;
                }
                using (var stream = new MemoryStream(Content))
                {
                    return new BinaryFormatter().Deserialize(stream);
                }
            }
            set
            {
                if (value == null)
                {
                    // Clearing the content also clears its type name and resets KeyId to 0, the
                    // same key an unrecognized content type gets.
                    Content = null;
                    ContentType = null;
                    KeyId = 0;
                    return;
                }
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, value);
                    Content = stream.ToArray();
                }
                // ContentType holds the full type name from GetType, for example
                // aqua.Dto.ProcessEngine.ProcessElementStatusUpdate, so rows can be filtered
                // without deserializing.
                ContentType = value.GetType().ToString();
                KeyId = GetKeyId(value);
            }
        }

        private static int GetKeyId(object _content)
        {
            // The checks run in order and the first match wins, so subclasses such as
            // LoadTestProcessElementStatusUpdate also map to their ProcessElementExecutionId; any
            // other type gives 0.
            if (_content is ExecutionRequest request) return request.ProcessElementExecutionId;
            if (_content is ProcessElementStatusUpdate update) return update.ProcessElementExecutionId;
            if (_content is ProcessElementExecution execution) return execution.Id;
            return 0;
        }
    }
}
