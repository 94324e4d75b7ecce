using aqua.DataAccess.Util;
using aqua.Dto.Customization;
using aqua.LazyLoadSupport;
using log4net;
using NHibernate;
using System;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// Bare project templates by template and by project.
    /// </summary>
    public interface IProjectTemplateEagerCache : IAbstractEagerCache
    {
        ProjectTemplate GetBareProjectTemplateById(int projectTemplateId);
        ProjectTemplate GetBareProjectTemplateByProjectId(int projectId);
    }
}
