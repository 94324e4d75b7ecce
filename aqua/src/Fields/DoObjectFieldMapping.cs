namespace aqua.Fields
{
    /// <summary>
    /// The property of a client-side data object that holds a field's value.
    /// </summary>
    public class DoObjectFieldMapping
    {
        public DoObjectFieldMapping(string _name)
        {
            Name = _name;
        }

        public string Name { get; private set; }
    }
}
