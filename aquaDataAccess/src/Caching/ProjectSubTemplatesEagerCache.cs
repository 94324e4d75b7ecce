/*
 * Caches each project's sub templates in an AbstractEagerCache keyed by project id, wrapping them
 * in a holder that carries their own version. The overrides supply the two things the base cache
 * works with: the current sub-templates version for a project and a freshly loaded element.
 * Loading walks the sub templates for lazy proxies and only logs a warning if one is found.
 */
using aqua.DataAccess.Util;
using aqua.Dto.Customization;
using aqua.Dto.Interfaces;
using aqua.Dto.Tree;
using aqua.LazyLoadSupport;
using log4net;
using NHibernate;
using System;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// Versions the ProjectSubTemplates, because the collection in the Project carries the version of the project itself, rather then the subtemplates.
    /// The Id of the holder (IVersionableObject and IObjectWithId) is the project id.
    /// </summary>
    public class ProjectSubTemplatesVersionHolder : IVersionableObject, IObjectWithId
    {
        /// <summary>
        /// The id passed here is the project id, which makes it the cache key.
        /// </summary>
        public ProjectSubTemplatesVersionHolder(int projectId, ProjectSubTemplates projectSubTemplates, int version)
        {
            Id = projectId;
            ProjectSubTemplates = projectSubTemplates;
            Version = version;
        }

        public ProjectSubTemplates ProjectSubTemplates { get; set; }
        public int Version { get; set; }
        public int Id { get; set; }
    }

    public class ProjectSubTemplatesEagerCache : AbstractEagerCache<ProjectSubTemplatesVersionHolder>, IProjectSubTemplatesEagerCache
    {
        private static ILog _Log = LogManager.GetLogger("aqua.DataAccess.Caching.ProjectSubTemplatesEagerCache");
        private static DbSpecificSingleton<ProjectSubTemplatesEagerCache> _DbSpecificSingleton = new DbSpecificSingleton<ProjectSubTemplatesEagerCache>(() => new ProjectSubTemplatesEagerCache());

        public static ProjectSubTemplatesEagerCache Instance
        {
            get
            {
                return _DbSpecificSingleton.Instance;
            }
        }

        public ProjectSubTemplates GetProjectSubTemplatesByProjectId(int projectId)
        {
            // The holder is returned by GetById and only its ProjectSubTemplates part is handed
            // out.
            return GetById(projectId).ProjectSubTemplates;
        }

        protected override int? GetCurrentVersion(ISession session, int projectId)
        {
            return ProjectDataManager.GetProjectSubTemplatesVersion(session, projectId);
        }

        /// <summary>
        /// A found proxy is logged but the element is still returned and cached; the version is
        /// read after the sub templates are loaded and stored in the holder.
        /// </summary>
        protected override ProjectSubTemplatesVersionHolder LoadElement(ISession session, int projectId)
        {
            var projectSubTemplates = ProjectDataManager.GetProjectSubTemplates(session, projectId);
            var visitorVerifier = new DefaultLazyProxyVisitorVerifier();
            var visitor = new LazyProxyVisitor(visitorVerifier.VerifyLazyProxy);
            visitor.Visit(projectSubTemplates);
            if (visitorVerifier.AnyProxyFound)
            {
                _Log.WarnFormat("Lazy proxy detected in ProjectSubTemplates ProjectId:{0}. This should not happen, please contact aqua support.", projectId);
            }
            var version = ProjectDataManager.GetProjectSubTemplatesVersion(session, projectId);
            return new ProjectSubTemplatesVersionHolder(projectId, projectSubTemplates, version);
        }
    }
}
