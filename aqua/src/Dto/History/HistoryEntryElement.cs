using System;
using System.Xml.Serialization;
using aqua.Dto.History.Elements;

namespace aqua.Dto.History
{
    /// <summary>
    /// One change recorded in a history entry. The changes of an entry are stored as XML, so every
    /// kind of change is listed here for the serializer.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(HistoryPropertyChanged))]
    [XmlInclude(typeof(HistoryMultiChoicePropertyChanged))]
    [XmlInclude(typeof(HistoryListValuesChanged))]
    [XmlInclude(typeof(HistoryObjectCreated))]
    [XmlInclude(typeof(HistoryObjectCopied))]
    [XmlInclude(typeof(HistoryObjectMoved))]
    [XmlInclude(typeof(HistoryObjectMigrated))]
    [XmlInclude(typeof(HistoryObjectNewVersionCreated))]
    [XmlInclude(typeof(HistoryDependencyChanged))]
    [XmlInclude(typeof(HistoryPostChanged))]
    [XmlInclude(typeof(HistoryScriptChanged))]
    [XmlInclude(typeof(HistoryScriptFileChanged))]
    [XmlInclude(typeof(HistorySyncError))]
    [XmlInclude(typeof(HistoryInnerElement))]
    public abstract class HistoryEntryElement
    {
    }
}
