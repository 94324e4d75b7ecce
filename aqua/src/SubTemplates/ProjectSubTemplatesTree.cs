using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Customization;
using aqua.Dto.Dynamic;
using aqua.Dto.TestSet;
using aqua.Dto.Tree;
using aqua.Transfer.ProjectConfig;
using aqua.Utils;

namespace aqua.SubTemplates
{
    /// <summary>
    /// The project template as it applies in each folder: the folder's sub template and those of the folders above it
    /// add their field values to the template's value sets (matched by unique id). Results are cached; the tree is
    /// valid as long as the template and sub template versions it was built from are current.
    /// </summary>
    public class ProjectSubTemplatesTree
    {
        /// <summary>
        /// The parent of a folder (0 for top-level folders); null if unknown.
        /// </summary>
        public delegate int? ParentFolderGetter(int folderId);

        private readonly ProjectTemplate _template;
        private readonly Dictionary<int, ProjectSubTemplate> _subTemplatesByFolderId;
        private readonly int _subTemplatesVersion;
        private readonly int _templateVersion;
        private readonly ParentFolderGetter _parentFolderGetter;
        private readonly Dictionary<int, ProjectTemplate> _templatesByFolderId = new Dictionary<int, ProjectTemplate>();
        private ProjectTemplate _completeTemplate;

        public ProjectSubTemplatesTree(ProjectTemplate _template, ProjectSubTemplates _subTemplates, int _subTemplatesVersion, ParentFolderGetter _parentFolderGetter)
        {
            this._template = _template;
            this._templateVersion = _template == null ? 0 : _template.Version;
            this._subTemplatesVersion = _subTemplatesVersion;
            this._parentFolderGetter = _parentFolderGetter;
            _subTemplatesByFolderId = (_subTemplates?.SubTemplates ?? new List<ProjectSubTemplate>())
                .Where(s => s != null)
                .GroupBy(s => s.FolderId)
                .ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// True if the tree was built from the given template and sub template versions. (Changes of the folder tree
        /// invalidate the cached tree explicitly.)
        /// </summary>
        public bool IsValid(int? _templateVersion, int? _projectTreeVersion, int? _subTemplatesVersion)
        {
            return _templateVersion == this._templateVersion && _subTemplatesVersion == this._subTemplatesVersion;
        }

        /// <summary>
        /// The template with the field values of all sub templates of the project.
        /// </summary>
        public ProjectTemplate GetCompleteProjectTemplate()
        {
            lock (_templatesByFolderId)
            {
                if (_completeTemplate == null)
                    _completeTemplate = Merge(_subTemplatesByFolderId.Values.OrderBy(s => s.FolderId));
                return _completeTemplate;
            }
        }

        /// <summary>
        /// The template for the items of a folder: with the field values of the sub templates of the folder and of
        /// all folders above it (the project's root sub template included).
        /// </summary>
        public ProjectTemplate GetProjectTemplatePerFolder(int _folderId)
        {
            lock (_templatesByFolderId)
            {
                ProjectTemplate result;
                if (!_templatesByFolderId.TryGetValue(_folderId, out result))
                {
                    result = Merge(GetSubTemplatesOnPath(_folderId));
                    _templatesByFolderId[_folderId] = result;
                }
                return result;
            }
        }

        /// <summary>
        /// The sub templates from the project root down to the folder.
        /// </summary>
        private IEnumerable<ProjectSubTemplate> GetSubTemplatesOnPath(int _folderId)
        {
            var path = new List<ProjectSubTemplate>();
            var seen = new HashSet<int>();
            int? current = _folderId;
            while (current.HasValue && seen.Add(current.Value))
            {
                ProjectSubTemplate subTemplate;
                if (_subTemplatesByFolderId.TryGetValue(current.Value, out subTemplate))
                    path.Insert(0, subTemplate);
                if (current.Value == 0)
                    break;
                current = _parentFolderGetter == null ? 0 : (_parentFolderGetter(current.Value) ?? 0);
            }
            return path;
        }

        /// <summary>
        /// A deep copy of the template with the values of the sub templates added to the matching value sets.
        /// </summary>
        private ProjectTemplate Merge(IEnumerable<ProjectSubTemplate> _subTemplates)
        {
            List<ProjectSubTemplate> subTemplates = _subTemplates.ToList();
            if (_template == null || subTemplates.Count == 0)
                return _template;

            var copy = (ProjectTemplate)SerializationHelper.DeserializeObjectFromByteArray(SerializationHelper.SerializeObjectToByteArray(_template));
            foreach (BaseObjectSubTemplate boSubTemplate in subTemplates.SelectMany(s => s.GetAllBaseObjectSubTemplates()))
            {
                foreach (SubTemplateFieldValueSet subSet in boSubTemplate.ValueSets ?? new List<SubTemplateFieldValueSet>())
                {
                    FieldValueSet target = copy.GetFieldValueSetByFVSUniqueId(subSet.UniqueId);
                    if (target == null || subSet.FieldValues == null)
                        continue;
                    if (target.FieldValues == null)
                        target.FieldValues = new List<FieldValue>();
                    foreach (FieldValue value in subSet.FieldValues)
                    {
                        if (!target.FieldValues.Any(v => v.Id == value.Id))
                            target.FieldValues.Add(value);
                    }
                }
            }
            return copy;
        }
    }
}
