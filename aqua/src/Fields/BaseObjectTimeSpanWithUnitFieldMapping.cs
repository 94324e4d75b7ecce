namespace aqua.Fields
{
    /// <summary>
    /// A time span field is held by two properties: the amount and its unit.
    /// </summary>
    public class BaseObjectTimeSpanWithUnitFieldMapping : BaseObjectFieldMapping
    {
        public BaseObjectTimeSpanWithUnitFieldMapping(string _timeSpanName, string _unitName) : base(_timeSpanName)
        {
            TimeSpanName = _timeSpanName;
            UnitName = _unitName;
        }

        public string TimeSpanName { get; private set; }

        public string UnitName { get; private set; }
    }
}
