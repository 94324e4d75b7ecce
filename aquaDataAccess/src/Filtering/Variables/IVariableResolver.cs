namespace aqua.DataAccess.Filtering.Variables
{
    /// <summary>
    /// Gives the value of a filter variable such as ME; null when the name is unknown.
    /// </summary>
    public interface IVariableResolver
    {
        object ResolveVariable(string _name);
    }
}
