/*
 * Groups six cache interfaces behind one accessor, so a caller reaches each cache through a single
 * dependency.
 */
namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// Access to the cache singletons.
    /// </summary>
    public interface IDataAccessCachesAccessor
    {
        IAgentPoolCache AgentPools { get; }
        IFieldValueCache FieldValues { get; }
        IProjectCache Projects { get; }
        /// <summary>
        /// ProjectSubTemplates and ProjectTemplates both extend IAbstractEagerCache, so single
        /// entries reload through PerformLoad.
        /// </summary>
        IProjectSubTemplatesEagerCache ProjectSubTemplates { get; }
        IProjectTemplateEagerCache ProjectTemplates { get; }
        IProjectTreeCache ProjectTrees { get; }
    }
}
