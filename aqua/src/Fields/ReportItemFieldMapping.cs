namespace aqua.Fields
{
    /// <summary>
    /// The property of a report item that holds a field's value.
    /// </summary>
    public class ReportItemFieldMapping
    {
        public ReportItemFieldMapping(string _name)
        {
            Name = _name;
        }

        public string Name { get; private set; }
    }
}
