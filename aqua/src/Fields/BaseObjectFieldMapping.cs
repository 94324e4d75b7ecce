namespace aqua.Fields
{
    /// <summary>
    /// The property of the base object (aqua.Dto.aquaBaseObject and its subclasses) that holds a field's value.
    /// </summary>
    public class BaseObjectFieldMapping
    {
        public BaseObjectFieldMapping(string _name)
        {
            Name = _name;
        }

        public string Name { get; private set; }
    }
}
