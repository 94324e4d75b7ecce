using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.ConfigCache;
using aqua.Dto.Interfaces;
using aqua.Dto.Notification;

namespace aqua.Dto.Customization
{
    /// <summary>
    /// The customization of a project: per item type the value sets, custom fields and layouts,
    /// the customization of executions, the item versions and the notification texts.
    /// </summary>
    [Serializable]
    public class ProjectTemplate : IVersionableObject
    {
        #region Properties

        public virtual int Id { get; set; }

        public virtual int Version { get; set; }

        /// <summary>
        /// The project the template belongs to; 0 for a template of no project.
        /// </summary>
        public virtual int OwnerProjectId { get; set; }

        /// <summary>
        /// The template new projects start from.
        /// </summary>
        public virtual bool IsDefault { get; set; }

        public virtual BaseObjectTemplate RequirementTemplate { get; set; }

        public virtual BaseObjectTemplate TestCaseTemplate { get; set; }

        public virtual BaseObjectTemplate TestScenarioTemplate { get; set; }

        public virtual BaseObjectTemplate DefectTemplate { get; set; }

        public virtual BaseObjectTemplate ScriptTemplate { get; set; }

        public virtual TestJobExecutionTemplate TestJobExecutionTemplate { get; set; }

        /// <summary>
        /// The item versions of the project.
        /// </summary>
        public virtual FieldValueSet ItemVersionFieldValueSet { get; set; }

        public virtual IList<NotificationTemplate> NotificationTemplates { get; set; } = new List<NotificationTemplate>();

        #endregion

        #region Lookups

        /// <summary>
        /// The template of an item type; null for a type without one.
        /// </summary>
        public virtual BaseObjectTemplate GetBaseObjectTemplateByType(ObjectType _objectType)
        {
            switch (_objectType)
            {
                case ObjectType.Requirement:
                    return RequirementTemplate;
                case ObjectType.TestCase:
                    return TestCaseTemplate;
                case ObjectType.TestScenario:
                    return TestScenarioTemplate;
                case ObjectType.Defect:
                    return DefectTemplate;
                case ObjectType.Script:
                    return ScriptTemplate;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The templates of all item types that have one.
        /// </summary>
        public virtual IEnumerable<BaseObjectTemplate> GetBaseObjectTemplates()
        {
            return new[] { RequirementTemplate, TestCaseTemplate, TestScenarioTemplate, DefectTemplate, ScriptTemplate }.Where(t => t != null);
        }

        /// <summary>
        /// Every value set of the template: of the item types, of the executions and the item versions.
        /// </summary>
        public virtual IEnumerable<FieldValueSet> GetAllFieldValueSets()
        {
            IEnumerable<FieldValueSet> sets = GetBaseObjectTemplates().SelectMany(t => t.GetFieldValueSets());
            if (TestJobExecutionTemplate != null && TestJobExecutionTemplate.ItemVersionFieldValueSet != null)
            {
                sets = sets.Concat(new[] { TestJobExecutionTemplate.ItemVersionFieldValueSet });
            }
            if (ItemVersionFieldValueSet != null)
            {
                sets = sets.Concat(new[] { ItemVersionFieldValueSet });
            }
            return sets.Distinct();
        }

        /// <summary>
        /// The value with the id from any value set of the template, deleted ones too; null if
        /// there is none.
        /// </summary>
        public virtual FieldValue GetFieldValue(int _valueId)
        {
            return GetAllFieldValueSets().Select(s => s.GetValueByIdIncludeDeleted(_valueId)).FirstOrDefault(v => v != null);
        }

        public virtual FieldValueSet GetFieldValueSetByFVSUniqueId(string _uniqueId)
        {
            return GetAllFieldValueSets().FirstOrDefault(s => s.UniqueId == _uniqueId);
        }

        /// <summary>
        /// The value set of a property of an item type; null if there is none.
        /// </summary>
        public virtual FieldValueSet GetFieldValueSetForObjectTypeAndPropertyName(ObjectType _objectType, string _propertyName)
        {
            if (_propertyName == "ItemVersion" && ItemVersionFieldValueSet != null)
            {
                return ItemVersionFieldValueSet;
            }
            BaseObjectTemplate template = GetBaseObjectTemplateByType(_objectType);
            return template != null ? template.GetFieldValueSetByPropertyName(_propertyName) : null;
        }

        #endregion

        #region Copies

        /// <summary>
        /// Called after the template was loaded or saved: gives each item type template its type.
        /// </summary>
        public virtual void AfterLoad()
        {
            if (RequirementTemplate != null) RequirementTemplate.ObjectType = ObjectType.Requirement;
            if (TestCaseTemplate != null) TestCaseTemplate.ObjectType = ObjectType.TestCase;
            if (TestScenarioTemplate != null) TestScenarioTemplate.ObjectType = ObjectType.TestScenario;
            if (DefectTemplate != null) DefectTemplate.ObjectType = ObjectType.Defect;
            if (ScriptTemplate != null) ScriptTemplate.ObjectType = ObjectType.Script;
        }

        /// <summary>
        /// An unsaved copy: all parts are copied (without ids), the layouts loaded through
        /// <paramref name="_resolver"/> so the copy carries their text. The item versions value set
        /// is shared by the executions template where the original shares it.
        /// </summary>
        public virtual ProjectTemplate GetTransientCopy(LongStringDataInfo.LongStringDataResolver _resolver)
        {
            ProjectTemplate copy = new ProjectTemplate
            {
                Version = 0,
                OwnerProjectId = OwnerProjectId,
                IsDefault = IsDefault,
                RequirementTemplate = RequirementTemplate != null ? RequirementTemplate.Clone(_resolver) : null,
                TestCaseTemplate = TestCaseTemplate != null ? TestCaseTemplate.Clone(_resolver) : null,
                TestScenarioTemplate = TestScenarioTemplate != null ? TestScenarioTemplate.Clone(_resolver) : null,
                DefectTemplate = DefectTemplate != null ? DefectTemplate.Clone(_resolver) : null,
                ScriptTemplate = ScriptTemplate != null ? ScriptTemplate.Clone(_resolver) : null,
                TestJobExecutionTemplate = TestJobExecutionTemplate != null ? TestJobExecutionTemplate.Clone() : null,
                ItemVersionFieldValueSet = ItemVersionFieldValueSet != null ? ItemVersionFieldValueSet.Clone() : null,
                NotificationTemplates = (NotificationTemplates ?? new List<NotificationTemplate>()).Select(n => n.Clone()).ToList(),
            };
            if (TestJobExecutionTemplate != null && ItemVersionFieldValueSet != null
                && ReferenceEquals(TestJobExecutionTemplate.ItemVersionFieldValueSet, ItemVersionFieldValueSet))
            {
                copy.TestJobExecutionTemplate.ItemVersionFieldValueSet = copy.ItemVersionFieldValueSet;
            }
            copy.AfterLoad();
            return copy;
        }

        #endregion
    }
}
