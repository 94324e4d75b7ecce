using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// How the history compares and shows a property.
    /// </summary>
    [Serializable]
    public enum HistoryPropertyType
    {
        MultiTest,
        Script,
        MultiValuesField,
        Enum,
        ExtensionList,
        TestJobParameter,
        Sprint,
        SingleValueField,
        MultiChoiceList,
    }
}
