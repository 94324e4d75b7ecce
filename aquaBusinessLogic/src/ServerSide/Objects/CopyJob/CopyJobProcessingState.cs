/*
 * Progress record for a copy job that round-trips through XmlSerializer. Processed item ids and
 * three id mappings are held as lists of Pair, because XmlSerializer cannot handle dictionaries.
 * The dictionary constructors flatten dictionaries into those lists, and the Get methods rebuild
 * new dictionaries from them. ToXML and CreateFromXML convert the whole object to and from a
 * string through one shared serializer, which writes and reads only the public read/write
 * properties.
 */
using aqua.Utils.Touples;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace aqua.BusinessLogic.ServerSide.Objects.CopyJob
{
    [System.Serializable]
    public class CopyJobProcessingState
    {
        #region Constructors

        /// <summary>
        /// Every list starts empty, so a new state serializes and the Get methods work without null
        /// checks.
        /// </summary>
        public CopyJobProcessingState()
        {
            _ProcessedItems = new List<int>();
            _TargetToSourceObjectMappingList = new List<Pair<int, int>>();
            _TargetReqToSourceParentMappingList = new List<Pair<int, int>>();
            _SourceIdToSourceUtilScriptIdsMappingList = new List<Pair<int, List<int>>>();
        }

        /// <summary>
        /// Copies its inputs into new lists; a null argument just leaves that list empty.
        /// </summary>
        public CopyJobProcessingState(IList<int> _processedItems, IDictionary<int, int> _targetToSourceObjectMappingDict, IDictionary<int, int> _targetReqToSourceParentMappingDict, IDictionary<int, IList<int>> _sourceIdToSourceUtilScriptIdsMappingDict)
        {
            _ProcessedItems = new List<int>();
            if (_processedItems != null)
            {
                _ProcessedItems.AddRange(_processedItems);
                // Processed ids are sorted here, so input 7, 3, 5 is stored as 3, 5, 7.
                _ProcessedItems.Sort();
            }

            _TargetToSourceObjectMappingList = new List<Pair<int, int>>();
            if (_targetToSourceObjectMappingDict != null)
            {
                _TargetToSourceObjectMappingList.AddRange(_targetToSourceObjectMappingDict.ToList().ConvertAll(p => new Pair<int, int>(p)));
            }

            _TargetReqToSourceParentMappingList = new List<Pair<int, int>>();
            if (_targetReqToSourceParentMappingDict != null)
            {
                _TargetReqToSourceParentMappingList.AddRange(_targetReqToSourceParentMappingDict.ToList().ConvertAll(p => new Pair<int, int>(p)));
            }

            _SourceIdToSourceUtilScriptIdsMappingList = new List<Pair<int, List<int>>>();
            if (_sourceIdToSourceUtilScriptIdsMappingDict != null)
            {
                // Each id list is copied with ToList, so later changes to the caller's lists do
                // not reach this state.
                _SourceIdToSourceUtilScriptIdsMappingList.AddRange(_sourceIdToSourceUtilScriptIdsMappingDict.ToList().ConvertAll(p => new Pair<int, List<int>>(p.Key, p.Value.ToList())));
            }
        }

        public CopyJobProcessingState(IList<int> _processedItems, IDictionary<int, int> _targetToSourceObjectMappingDict, IDictionary<int, int> _targetReqToSourceParentMappingDict, IDictionary<int, IList<int>> _sourceIdToSourceUtilScriptIdsMappingDict, string _exceptionMessage, string _exceptionStackTrace)
            : this(_processedItems, _targetToSourceObjectMappingDict, _targetReqToSourceParentMappingDict, _sourceIdToSourceUtilScriptIdsMappingDict)
        {
            _ExceptionMessage = _exceptionMessage;
            _ExceptionStackTrace = _exceptionStackTrace;
        }

        #endregion

        #region Property fields

        private List<int> _ProcessedItems;
        private List<Pair<int, int>> _TargetToSourceObjectMappingList;
        private List<Pair<int, int>> _TargetReqToSourceParentMappingList;
        private List<Pair<int, List<int>>> _SourceIdToSourceUtilScriptIdsMappingList;
        private string _ExceptionMessage;
        private string _ExceptionStackTrace;

        #endregion

        #region Property Methods

        public IList<int> GetProcessedItemsList()
        {
            // Read-only wrapper over the live list. Callers cannot add through it, but it shows
            // later changes made to that same list.
            return _ProcessedItems.AsReadOnly();

        }
        public IDictionary<int, int> GetTargetToSourceObjectMappingDict()
        {
            // Builds a new dictionary on each call; two pairs with the same first value make Add
            // throw ArgumentException.
            Dictionary<int, int> dict = new Dictionary<int, int>();
            _TargetToSourceObjectMappingList.ForEach((pair) => dict.Add(pair.FieldK, pair.FieldL));
            return dict;
        }
        public IDictionary<int, int> GetTargetReqToSourceParentMappingDict()
        {
            Dictionary<int, int> dict = new Dictionary<int, int>();
            _TargetReqToSourceParentMappingList.ForEach((pair) => dict.Add(pair.FieldK, pair.FieldL));
            return dict;
        }
        public IDictionary<int, IList<int>> GetSourceIdToSourceUtilScriptIdsMappingDict()
        {
            Dictionary<int, IList<int>> dict = new Dictionary<int, IList<int>>();
            _SourceIdToSourceUtilScriptIdsMappingList.ForEach((Pair<int, List<int>> pair) => dict.Add(pair.FieldK, pair.FieldL));
            return dict;
        }

        #endregion

        #region XML Serialization

        public static CopyJobProcessingState CreateFromXML(string _xml)
        {
            // Null or empty input gives null rather than an empty state, so CopyJob's XML setter
            // supplies a new state itself. Malformed XML makes Deserialize throw
            // InvalidOperationException.
            if (_xml == null || _xml == "")
            {
                return null;
            }
            StringReader stringReader = new StringReader(_xml);
            return (CopyJobProcessingState)_XmlSerializer.Deserialize(stringReader);
        }

        public string ToXML()
        {
            StringBuilder sb = new StringBuilder();
            StringWriter stringWriter = new StringWriter(sb);
            _XmlSerializer.Serialize(stringWriter, this);
            return sb.ToString();
        }

        /// <summary>
        /// Built once and reused for every call. Pair&lt;int,int&gt; is passed as an extra known
        /// type for the mapping lists.
        /// </summary>
        private static XmlSerializer _XmlSerializer = GetXmlSerializer();

        private static XmlSerializer GetXmlSerializer()
        {
            return new XmlSerializer(typeof(CopyJobProcessingState), new System.Type[] { typeof(aqua.Utils.Touples.Pair<int, int>) });
        }

        #endregion


        /// <summary>
        /// These settable lists are what the serializer writes and reads back; the Get methods
        /// above are not serialized.
        /// </summary>
        public List<int> ProcessedItems
        {
            get { return _ProcessedItems; }
            set { _ProcessedItems = value; }
        }

        public List<Pair<int, int>> TargetReqToSourceParentMappingList
        {
            get { return _TargetReqToSourceParentMappingList; }
            set { _TargetReqToSourceParentMappingList = value; }
        }

        public List<Pair<int, int>> TargetToSourceObjectMappingList
        {
            get { return _TargetToSourceObjectMappingList; }
            set { _TargetToSourceObjectMappingList = value; }
        }

        public List<Pair<int, List<int>>> SourceIdToSourceUtilScriptIdsMappingList
        {
            get { return _SourceIdToSourceUtilScriptIdsMappingList; }
            set { _SourceIdToSourceUtilScriptIdsMappingList = value; }
        }

        public string ExceptionMessage
        {
            get { return _ExceptionMessage; }
            set { _ExceptionMessage = value; }
        }

        public string ExceptionStackTrace
        {
            get { return _ExceptionStackTrace; }
            set { _ExceptionStackTrace = value; }
        }

    }
}
