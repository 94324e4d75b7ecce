/*
 * Gives callers an instance to hold and substitute for the defect folder query, in place of
 * calling ProjectBaseObjectsDataManager directly.
 */
using aqua.DataAccess.DataFetch;
using aqua.DataAccess.Filtering;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Customization;
using aqua.Dto.FolderCaching;
using aqua.Dto.ProcessEngine;
using aqua.Dto.Requirements;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using log4net;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Criterion;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace aqua.DataAccess
{
    /// <summary>
    /// Instance access to the folder content queries of ProjectBaseObjectsDataManager.
    /// </summary>
    public interface IProjectBaseObjectsDataManager
    {
        /// <summary>
        /// Nine parameters: the custom fields, project and folder ids, four flags, a FilterCriteria
        /// and a QuerySortLimitInfo for sorting and limits. Returns a concrete List&lt;Defect&gt;,
        /// not an IList.
        /// </summary>
        List<Defect> GetProjectFolderDefects(IList<CustomField> _customFields, int _projectId, int _projectFolderId, bool _recursive, bool _recycled, bool _includeArchived, bool _getText, FilterCriteria _criteria, QuerySortLimitInfo _sorting);
    }
}
