/*
 * Gives every project template that lacks a test job execution template a new one with a default
 * layout. Template IDs are collected in a read-only session first. Each template is then changed
 * and committed in its own read-write session, so a failure leaves templates committed before it
 * done; because those no longer have a null template, a rerun skips them.
 */
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.Customization;
using aqua.Fields;
using log4net;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide.Migration.Variables
{
    public class TestJobExecutionTemplateMigrator : ITestJobExecutionTemplateMigrator
    {
        private readonly aqua.Customization.IProjectTemplateLayoutHelper _projectTemplateLayoutHelper;

        private static readonly ILog _Log = LogManager.GetLogger(typeof(TestJobExecutionTemplateMigrator));

        public TestJobExecutionTemplateMigrator(aqua.Customization.IProjectTemplateLayoutHelper projectTemplateLayoutHelper)
        {
            _projectTemplateLayoutHelper = projectTemplateLayoutHelper;
        }

        public void MigrateTestJobExecutionTemplate()
        {
            _Log.DebugFormat($"Starting migration of test job execution template.");

            // The IDs are held outside the read-only scope so that scope is closed before any
            // writing begins.
            System.Collections.Generic.IList<int> templateIds;
            using (var session = new ReadOnlySessionScope())
            {
                templateIds = session.Session.Query<ProjectTemplate>()
                                              .Where(pt => pt.TestJobExecutionTemplate == null)
                                              .Select(pt => pt.Id)
                                              .ToList();
                if (templateIds.Count == 0)
                {
                    _Log.DebugFormat($"Test job execution template ended: Nothing to migrate.");
                    return;
                }
            }
            _Log.DebugFormat("{0} of template project to be migrated", templateIds.Count);

            foreach (int templateId in templateIds)
            {
                using (var session = new ReadWriteSessionScope())
                {
                    var defTemplate = session.Session.Get<ProjectTemplate>(templateId);
                    defTemplate.TestJobExecutionTemplate = new TestJobExecutionTemplate();
                    // The new template takes the same ItemVersionFieldValueSet as the defect
                    // template; a template without DefectTemplate throws here and stops the loop
                    // before this template is committed.
                    defTemplate.TestJobExecutionTemplate.ItemVersionFieldValueSet = defTemplate.DefectTemplate.ItemVersionFieldValueSet;
                    defTemplate.TestJobExecutionTemplate.Name = "TestJobExecution";
                    ReferenceFieldSet addReferenceFields = new ReferenceFieldSet(defTemplate);
                    System.Collections.Generic.List<BaseObjectTemplateLayoutWebEntry> newLayoutEntries = new
                       System.Collections.Generic.List<BaseObjectTemplateLayoutWebEntry>();
                    // The layout starts with a single field entry for the tested-version property.
                    newLayoutEntries.Add(new BaseObjectTemplateLayoutWebEntryField { PropertyName = ReferenceFieldSet.DoPropertyTestedVersion });

                    // UpdateLayout runs before RegenerateTitles, and both receive the same entry
                    // list, with RegenerateTitles also given the reference field set built for
                    // this template.
                    _projectTemplateLayoutHelper.UpdateLayout(defTemplate, aqua.Dto.ObjectType.TestJobExecution, newLayoutEntries);
                    _projectTemplateLayoutHelper.RegenerateTitles(addReferenceFields, defTemplate, aqua.Dto.ObjectType.TestJobExecution, newLayoutEntries);
                    session.Commit();
                }
            }
            _Log.DebugFormat($"Migration of test job execution template ended.");
        }
    }
}
