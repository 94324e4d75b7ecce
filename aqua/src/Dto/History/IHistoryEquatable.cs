namespace aqua.Dto.History
{
    /// <summary>
    /// A value that decides itself whether it changed, knowing which elements are being compared.
    /// </summary>
    public interface IHistoryEquatable
    {
        bool HistoryEquals(HistoryCalculatingStack _historyStack, object _valueAfter);
    }
}
