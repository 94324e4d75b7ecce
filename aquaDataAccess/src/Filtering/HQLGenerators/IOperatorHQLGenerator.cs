namespace aqua.DataAccess.Filtering.HQLGenerators
{
    /// <summary>
    /// Turns one criteria operator into an HQL condition; null means no condition.
    /// </summary>
    public interface IOperatorHQLGenerator
    {
        string GetQueryString();
    }
}
