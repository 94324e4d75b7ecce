/*
 * Records the id and name of a created item. HistoryEntry stores it as XML through its
 * XmlSerializer.
 */
using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// The item was created.
    /// </summary>
    [Serializable]
    public class HistoryObjectCreated : HistoryEntryElement
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to rebuild the change from
        /// stored XML.
        /// </summary>
        public HistoryObjectCreated()
        {
        }

        public HistoryObjectCreated(int _objectId, string _objectName)
        {
            ObjectId = _objectId;
            ObjectName = _objectName;
        }

        public virtual int ObjectId { get; set; }

        public virtual string ObjectName { get; set; }
    }
}
