using aqua.Dto.History;

namespace aqua.Dto.History.Elements
{
    /// <summary>
    /// An element of a list whose history records only additions and removals.
    /// </summary>
    public interface IHistorySimpleListElement
    {
        HistorySimpleListElementInfo GetHistorySimpleListElement(HistoryCalculatingStack _historyStack, HistoryElementRole _role);
    }
}
