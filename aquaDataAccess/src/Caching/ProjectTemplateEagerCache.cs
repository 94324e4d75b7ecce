using aqua.DataAccess.Util;
using aqua.Dto.Customization;
using aqua.LazyLoadSupport;
using log4net;
using NHibernate;
using System;

namespace aqua.DataAccess.Caching
{
    public class ProjectTemplateEagerCache : AbstractEagerCache<ProjectTemplate>, IProjectTemplateEagerCache
    {
        private static ILog _Log = LogManager.GetLogger("aqua.DataAccess.Caching.ProjectTemplateEagerCache");
        private static DbSpecificSingleton<ProjectTemplateEagerCache> _DbSpecificSingleton = new DbSpecificSingleton<ProjectTemplateEagerCache>(() => new ProjectTemplateEagerCache());

        public static ProjectTemplateEagerCache Instance
        {
            get
            {
                return _DbSpecificSingleton.Instance;
            }
        }

        /// <summary>
        /// Returns the single cached ProjectTemplate with the given ProjectTemplate.id. The project template lacks its children ProjectSubTemplates.
        /// The returned value is a cached instance.
        /// </summary>
        public ProjectTemplate GetBareProjectTemplateById(int projectTemplateId)
        {
            return GetById(projectTemplateId);
        }

        /// <summary>
        /// Returns the single cached ProjectTemplate associated with the given projectId. The project template lacks its children ProjectSubTemplates.
        /// The returned value is a cached instance.
        /// </summary>
        public ProjectTemplate GetBareProjectTemplateByProjectId(int projectId)
        {
            // This goes through ProjectCache, which populates all four containers, just to get the
            // template id.
            var project = ProjectCache.Instance.GetProjectById(projectId);
            var projectTemplateId = project.ProjectTemplate.Id;
            return GetById(projectTemplateId);
        }

        protected override int? GetCurrentVersion(ISession session, int projectTemplateId)
        {
            return ProjectDataManager.GetProjectTemplateVersion(session, projectTemplateId);
        }

        protected override ProjectTemplate LoadElement(ISession session, int projectTemplateId)
        {
            // The template is evicted and then loaded again, so the cache gets a fresh instance
            // and not one that is already tracked in the session.
            var projectTemplate = ProjectDataManager.EvictAndGetProjectTemplate(session, projectTemplateId);
            var visitorVerifier = new DefaultLazyProxyVisitorVerifier();
            var visitor = new LazyProxyVisitor(visitorVerifier.VerifyLazyProxy);
            visitor.Visit(projectTemplate);
            if (visitorVerifier.AnyProxyFound)
            {
                _Log.WarnFormat("Lazy proxy detected in ProjectTemplate Id:{0}. This should not happen, please contact aqua support.", projectTemplateId);
            }
            return projectTemplate;
        }
    }
}
