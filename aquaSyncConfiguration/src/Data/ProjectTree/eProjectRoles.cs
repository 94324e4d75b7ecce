namespace aquaSyncConfiguration.Data.ProjectTree
{
    /// <summary>
    /// Ids of the project roles that the client checks for.
    /// </summary>
    public enum eProjectRoles
    {
        Manager = 3
    }
}
