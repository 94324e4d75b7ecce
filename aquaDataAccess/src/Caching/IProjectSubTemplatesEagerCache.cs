/*
 * Declares the sub template lookup by project id on top of IAbstractEagerCache, so one project's
 * entry reloads through PerformLoad with a session and id.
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
    /// Sub templates of each project.
    /// </summary>
    public interface IProjectSubTemplatesEagerCache : IAbstractEagerCache
    {
        ProjectSubTemplates GetProjectSubTemplatesByProjectId(int projectId);
    }
}
