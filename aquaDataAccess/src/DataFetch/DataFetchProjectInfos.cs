/*
 * Builds the project and folder part of a query's where clause in three ways: the whole project,
 * one folder only, or folder trees limited by the folders the caller can reach. Each
 * implementation writes a text fragment against the given object alias. It also appends the values
 * of the named parameters it uses to the caller's list, so the fragment and the list must be used
 * together. The prefix goes in front of every parameter name, which lets several fragments share
 * one query without name clashes.
 */
using aqua.DataAccess.Util;
using aqua.Utils.Touples;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

namespace aqua.DataAccess.DataFetch
{
    /// <summary>
    /// Implementation of <code>IDataFetchProjectInfo</code> for a project specific search - the entire project is considered.
    /// </summary>
    public class WholeProjectDataFetchProjectInfo: IDataFetchProjectInfo
    {
        private int _ProjectId;

        /// <summary>
        /// Create DataFetchProjectInfo instance for project
        /// </summary>
        /// <param name="_projectId">Project Id of the search</param>
        public WholeProjectDataFetchProjectInfo(int _projectId)
        {
            _ProjectId = _projectId;
        }

        /// <inheritdoc />
        public int ProjectId => _ProjectId;

        /// <summary>
        /// Yields " alias.ProjectId = :prefixprojectId " and adds the project id under that name:
        /// alias bo with prefix p1_ gives " bo.ProjectId = :p1_projectId ".
        /// </summary>
        public string GenerateProjectFolderWhereClauseEntry(IList<Pair<string, object>> _additionalFilterParameterValues, 
            string _baseObjectName, string _projectParamPrefix)
        {
            var ret = new StringBuilder();
            var pParamName = $"{_projectParamPrefix}projectId";
            ret.AppendFormat(" {0}.ProjectId = :{1} ", _baseObjectName, pParamName);
            _additionalFilterParameterValues.Add(new Pair<string, object>(pParamName, _ProjectId));
            return ret.ToString();
        }
    }

    /// <summary>
    /// A specific folder - only the folder is considered, no subfolders
    /// </summary>
    public class NonRecursiveFolderDataFetchProjectInfo: IDataFetchProjectInfo
    {
        private int _ProjectId;
        private int _FolderId;


        /// <summary>
        /// Create DataFetchProjectInfo instance for project
        /// </summary>
        /// <param name="_projectId">Project Id of the search</param>
        /// <param name="_folderId">The only folder to be considered - no subfolder</param>
        public NonRecursiveFolderDataFetchProjectInfo(int _projectId, int _folderId)
        {
            _ProjectId = _projectId;
            _FolderId = _folderId;
        }

        /// <inheritdoc />
        public int ProjectId => _ProjectId;

        public string GenerateProjectFolderWhereClauseEntry(IList<Pair<string, object>> _additionalFilterParameterValues,
            string _baseObjectName, string _projectParamPrefix)
        {
            var ret = new StringBuilder();
            var pParamName = $"{_projectParamPrefix}projectId";
            ret.AppendFormat(" {0}.ProjectId = :{1} ", _baseObjectName, pParamName);
            _additionalFilterParameterValues.Add(new Pair<string, object>(pParamName, _ProjectId));
            // The folder test is an exact match on ProjectFolderId, so objects in subfolders are
            // left out.
            var fParamName = $"{_projectParamPrefix}folderToInclude";
            ret.AppendFormat(" AND {0}.ProjectFolderId = :{1} ", _baseObjectName, fParamName);
            _additionalFilterParameterValues.Add(new Pair<string, object>(fParamName, _FolderId));
            return ret.ToString();
        }
    }

    /// <summary>
    /// A folder and its subfolders can be considered
    /// </summary>
    public class RecursiveFolderDataFetchProjectInfo: IDataFetchProjectInfo
    {
        private int _ProjectId;
        private int _FolderId;
        private IList<int> _AccessibleFolderRoots;
        /// <summary>
        /// Create DataFetchProjectInfo instance for project
        /// </summary>
        /// <param name="_projectId">Project Id of the search</param>
        /// <param name="_folderId">The root folder to be considered</param>
        public RecursiveFolderDataFetchProjectInfo(int _projectId, int _folderId, 
                IList<int> _accessibleFolderRoots)
        {
            _ProjectId = _projectId;
            _FolderId = _folderId;
            _AccessibleFolderRoots = _accessibleFolderRoots;
        }

        /// <inheritdoc />
        public int ProjectId => _ProjectId;

        /// <summary>
        /// Always restricts to the project, then optionally to accessible folder trees and to one
        /// chosen folder tree, joining the parts with AND.
        /// </summary>
        public string GenerateProjectFolderWhereClauseEntry(IList<Pair<string, object>> _additionalFilterParameterValues,
            string _baseObjectName, string _projectParamPrefix)
        {
            var ret = new StringBuilder();
            var pParamName = $"{_projectParamPrefix}projectId";
            ret.AppendFormat(" {0}.ProjectId = :{1} ", _baseObjectName, pParamName);
            _additionalFilterParameterValues.Add(new Pair<string, object>(pParamName, _ProjectId));

            // A root of 0 in the accessible list adds no access restriction. Otherwise objects
            // must lie in a folder the view lists under one of the roots, and an empty list leaves
            // " AND ( 1=0 ) ", which matches nothing.
            if (!_AccessibleFolderRoots.Contains(0))
            {
                // Starting with 1=0 lets every chunk be joined with OR without a special first
                // case.
                ret.AppendFormat($" AND ( 1=0 ");
                int lastIndex = 0;
                // Splits the roots into IN lists of at most DefaultMaxElementCountInClause IDs
                // each; if that limit were 1000, 2500 roots would give chunks of 1000, 1000 and
                // 500. The IDs are written into the text as literals, not parameters.
                while (lastIndex < _AccessibleFolderRoots.Count)
                {
                    var maxCount = SafeInClauseWrapper.DefaultMaxElementCountInClause;
                    var nextIds = _AccessibleFolderRoots.Skip(lastIndex).Take(maxCount).ToArray();
                    var nextStr = string.Join(",", nextIds);
                    lastIndex += nextIds.Length;
                    ret.AppendFormat(" OR {0}.ProjectFolderId in (select folderParentView.FolderId from FolderParentView folderParentView where folderParentView.ParentFolderId " +
                        " in ({1})) ", _baseObjectName, nextStr);
                    
                }

                ret.AppendFormat($" ) ");
            }


            // A non-zero folder narrows results further to folders the view lists under it, ANDed
            // with any access filter; 0 adds no folder restriction. The ID is written in as a
            // literal.
            if (_FolderId != 0)
            {
                ret.AppendFormat(" AND {0}.ProjectFolderId in (select folderParentView.FolderId from FolderParentView folderParentView where folderParentView.ParentFolderId = {1}) ",
                    _baseObjectName, _FolderId);
            }
            return ret.ToString();
        }
    }
}
