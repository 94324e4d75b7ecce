namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// This class is meant to have access to underlying cache singletons in situations
    /// where it is not comfortable to directly access the singletons (e.g., in clients or during tests).
    /// </summary>
    public class DataAccessCachesAccessor : IDataAccessCachesAccessor
    {
        #region IDataAccessCachesAccessor Members

        /// <summary>
        /// Each property returns the current singleton instance on every call rather than a
        /// captured one, so callers always get whatever instance the singleton holder hands out at
        /// that moment.
        /// </summary>
        public IAgentPoolCache AgentPools
        {
            get { return AgentPoolCache.Instance; }
        }

        public IFieldValueCache FieldValues
        {
            get { return FieldValueCache.Instance; }
        }

        public IProjectCache Projects
        {
            get { return ProjectCache.Instance; }
        }

        public IProjectSubTemplatesEagerCache ProjectSubTemplates
        {
            get { return ProjectSubTemplatesEagerCache.Instance; }
        }

        public IProjectTemplateEagerCache ProjectTemplates
        {
            get { return ProjectTemplateEagerCache.Instance; }
        }

        /// <summary>
        /// The project tree cache is exposed here just like the others; its class is not among
        /// these files.
        /// </summary>
        public IProjectTreeCache ProjectTrees
        {
            get { return ProjectTreeCache.Instance; }
        }

        #endregion
    }
}
