/*
 * Declares project reads with a choice of how much to populate: GetProjectById without containers,
 * with a ProjectContainers set, or PopulateProject for a project already at hand. Templates come
 * complete by project, per project folder, or as the bare default. Two Invalidate calls each drop
 * one cached part of one project.
 */
using aqua.DataAccess.Databases;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Tree;
using aqua.SubTemplates;
using log4net;
using NHibernate;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// Projects, their templates and users.
    /// </summary>
    public interface IProjectCache
    {
        ProjectUsers GetProjectUsers(int _projectId);
        ProjectTemplate GetCompleteProjectTemplateByProject(int _projectId);
        ProjectTemplate GetProjectTemplateByProjectFolder(int _projectId, int _foldeId);
        ProjectTemplate GetDefaultBareProjectTemplate();
        void InvalidateProjectUsers(int _projectId);
        void InvalidateProjectSubTemplatesTree(int _projectId);
        Project GetProjectById(int _projectId, ProjectContainers _toPopulate);
        Project GetProjectById(int _projectId);
        void PopulateProject(Project _project, ProjectContainers _toPopulate);
    }
}
