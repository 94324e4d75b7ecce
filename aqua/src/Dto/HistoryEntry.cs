using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using aqua.Dto.History;
using aqua.Dto.History.Elements;

namespace aqua.Dto
{
    /// <summary>
    /// The changes one save made to an item (or project plan). The changes are stored as XML in
    /// <see cref="ChangedElementsXml"/>; a stored text that cannot be read gives no changes and
    /// keeps the error in <see cref="ParsingException"/>.
    /// </summary>
    [Serializable]
    public class HistoryEntry
    {
        [NonSerialized]
        private static XmlSerializer _Serializer;

        private List<HistoryEntryElement> _ChangedElements;
        private string _ChangedElementsXml;

        [NonSerialized]
        private Exception _ParsingException;

        public HistoryEntry()
        {
            _ChangedElements = new List<HistoryEntryElement>();
        }

        public HistoryEntry(DateTime _timeStamp, ObjectType _objectType, int _objectId)
            : this()
        {
            TimeStamp = _timeStamp;
            ObjectType = _objectType;
            ObjectId = _objectId;
        }

        #region Properties

        public virtual int Id { get; set; }

        public virtual int ObjectId { get; set; }

        public virtual ObjectType ObjectType { get; set; }

        /// <summary>
        /// Version of the item after the change.
        /// </summary>
        public virtual int Version { get; set; }

        public virtual DateTime TimeStamp { get; set; }

        /// <summary>
        /// The user who made the change; null for changes of the system.
        /// </summary>
        public virtual int? UserId { get; set; }

        /// <summary>
        /// The change was made by the system, not by a user.
        /// </summary>
        public virtual bool SystemChange { get; set; }

        /// <summary>
        /// Set once the personal data in the entry has been migrated.
        /// </summary>
        public virtual bool ReqPersDataMigr { get; set; }

        public virtual List<HistoryEntryElement> ChangedElements
        {
            get
            {
                if (_ChangedElements == null)
                {
                    _ChangedElements = ParseChangedElements(_ChangedElementsXml);
                }
                return _ChangedElements;
            }
            set
            {
                _ChangedElements = value;
            }
        }

        /// <summary>
        /// The changes as XML, as stored.
        /// </summary>
        public virtual string ChangedElementsXml
        {
            get
            {
                if (_ChangedElements == null)
                {
                    return _ChangedElementsXml;
                }
                using (StringWriter writer = new StringWriter())
                {
                    Serializer.Serialize(writer, _ChangedElements);
                    return writer.ToString();
                }
            }
            set
            {
                _ChangedElementsXml = value;
                _ChangedElements = null;
                _ParsingException = null;
            }
        }

        /// <summary>
        /// Why the stored changes could not be read; null if they could.
        /// </summary>
        public virtual Exception ParsingException
        {
            get
            {
                // reading the changes sets it
                List<HistoryEntryElement> elements = ChangedElements;
                return _ParsingException;
            }
        }

        #endregion

        private static XmlSerializer Serializer
        {
            get
            {
                if (_Serializer == null)
                {
                    _Serializer = new XmlSerializer(typeof(List<HistoryEntryElement>));
                }
                return _Serializer;
            }
        }

        private List<HistoryEntryElement> ParseChangedElements(string _xml)
        {
            if (string.IsNullOrEmpty(_xml))
            {
                return new List<HistoryEntryElement>();
            }
            try
            {
                using (StringReader reader = new StringReader(_xml))
                {
                    return (List<HistoryEntryElement>)Serializer.Deserialize(reader) ?? new List<HistoryEntryElement>();
                }
            }
            catch (InvalidOperationException ex)
            {
                _ParsingException = ex;
                return new List<HistoryEntryElement>();
            }
        }

        /// <summary>
        /// Calls the visitor for every change, depth first; the stack holds the inner elements the
        /// change lies in (innermost on top).
        /// </summary>
        public virtual void Traverse(Action<HistoryEntryElement, Stack<HistoryEntryElement>> _visitor)
        {
            Traverse(ChangedElements, new Stack<HistoryEntryElement>(), _visitor);
        }

        private static void Traverse(IEnumerable<HistoryEntryElement> _elements, Stack<HistoryEntryElement> _parents, Action<HistoryEntryElement, Stack<HistoryEntryElement>> _visitor)
        {
            if (_elements == null)
            {
                return;
            }
            foreach (HistoryEntryElement element in _elements)
            {
                _visitor(element, _parents);
                HistoryInnerElement inner = element as HistoryInnerElement;
                if (inner != null)
                {
                    _parents.Push(inner);
                    Traverse(inner.ChangedElements, _parents, _visitor);
                    _parents.Pop();
                }
            }
        }
    }
}
