using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// How the history compares and shows a property (None, the default: its value as it is).
    /// </summary>
    [Serializable]
    public enum HistoryPropertyType
    {
        None,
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
