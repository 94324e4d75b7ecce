using System;
using System.Collections.Generic;
using System.Linq;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto.TestScenarios;
using aqua.Utils;
using log4net;
using NHibernate.Linq;

namespace aqua.BusinessLogic.ServerSide.Migration.ExecutionsRTF
{
    /// <summary>
    /// This class handles RTF migration of technology independent RTF elements: screenshots, images and flowcharts.
    /// The class migrates RTFs in the following elements:
    /// - test step execution (description and expected results)
    /// </summary>
    public class ExecutionsRTFMigrator : IExecutionsRTFMigrator
    {
        /// <summary>
        /// Replaces old screenshot references in test step execution descriptions and expected
        /// results. It works in batches of 50, each committed in its own transaction.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(typeof (ExecutionsRTFMigrator));

        /// <summary>
        /// This methods migrates all RTF values in TestStepExecution that have ReqRTFPictMigr flag as True,
        /// i.e. the ones being imported from old Framework client.
        /// 
        /// The reason of migration:
        /// 
        /// Old format file:
        /// A technology independent screenshot, image or flowchart was embedded into the string both in design version and execution. They are referenced from the RTF using the following reference:
        /// <AQUADEF-NonTextContent-Screenshot>ScreenshotId:8619</AQUADEF-NonTextContent-Screenshot>
        /// 
        /// New format file:
        /// A technology independent element is stored in a table and has RTF with its technology dependent specific content (e.g. {\rtf1{\pict ...}}.
        /// A screenshot stored in this old format have the RTF referenced from the table in the following form:
        /// 
        /// {\rtf1\ansi{\pict\jpegblip\picw5080\pich3175...}}
        /// 
        /// </summary>
        /// <returns>
        /// True when migration was successful false when there were problems.
        /// </returns>
        public bool MigrateExecutionsRTFInOwnTransaction()
        {
            var success = true;
            IList<int> ids = null;

            using (var ss = new ReadOnlySessionScope())
            {
                ids = (from tse in ss.Session.Query<TestStepExecution>() where tse.ReqRTFPictMigr select tse.Id).ToList();
                if (ids.Count == 0)
                    return success; // nothing to do here!
            }

            var maxTestStepExecutionCountToProcessInOneCall = 50;
            var idsLeftToBeModified = ids.ToList();
            _Log.DebugFormat("Starting migration of RTFs in test step executions (DF041182). {0} test step executions to be analyzed.", idsLeftToBeModified.Count);

            while (idsLeftToBeModified.Count > 0)
            {
                var partialIds = idsLeftToBeModified.Take(maxTestStepExecutionCountToProcessInOneCall).ToList();
                idsLeftToBeModified = idsLeftToBeModified.Skip(maxTestStepExecutionCountToProcessInOneCall).ToList();
                // A failing batch is logged and marks the run unsuccessful, but the remaining
                // batches still run. Its flags stay set because Commit is skipped, so a later run
                // retries those rows.
                try
                {
                    using (var sessionScope = new ReadWriteSessionScope())
                    {
                        var changedExecutionsIds = new HashSet<int>();
                        var numberOfChangedStepExecutions = 0;

                        foreach (var stepExecutionId in partialIds)
                        {
                            var tse = sessionScope.Session.Get<TestStepExecution>(stepExecutionId);
                            try
                            {
                                var somethingHasBeenModified = false;

                                //step execution description
                                var convertedDesc = RtfScreenShotsHelper.ConvertFakeScreenShotsToPlaceholders(tse.Description);

                                // Only texts that actually change are assigned and counted, and
                                // only those cause their job execution's header to be touched.
                                if (tse.Description != convertedDesc)
                                {
                                    tse.Description = convertedDesc;
                                    somethingHasBeenModified = true;
                                }

                                //step execution expected result
                                var convertedExpRes = RtfScreenShotsHelper.ConvertFakeScreenShotsToPlaceholders(tse.ExpectedResults);

                                if (tse.ExpectedResults != convertedExpRes)
                                {
                                    tse.ExpectedResults = convertedExpRes;
                                    somethingHasBeenModified = true;
                                }

                                if (somethingHasBeenModified)
                                {
                                    changedExecutionsIds.Add(tse.TestJobExecution.Id);
                                    numberOfChangedStepExecutions++;
                                }

                                // The flag is cleared even when nothing changed, so the row is not
                                // analyzed again.
                                tse.ReqRTFPictMigr = false;
                            }
                            catch (Exception ex)
                            {
                                _Log.ErrorFormat("Could not migrate RTFs in TestStepExecution.Id:{0}: {1}", tse.Id, ex.Message);
                                // Rethrowing abandons the whole batch, including steps of this
                                // batch that were already converted.
                                throw;
                            }
                        }

                        // The header ids are the TestJobExecution ids of the changed steps.
                        var testJobExecutionsHeaders = InClauseHelper.RetrieveWithInClause(changedExecutionsIds.ToList(),
                                                                                          (headerIds) =>
                                                                                          sessionScope.Session.QueryOver<TestJobExecutionHeader>()
                                                                                                      .AndRestrictionOn(tjeh => tjeh.Id)
                                                                                                      .IsInG(headerIds)
                                                                                                      .List());

                        foreach (var tjeh in testJobExecutionsHeaders)
                        {
                            // Each affected header is bumped once per batch, however many of its
                            // steps changed.
                            tjeh.Version++;
                            tjeh.LastModified = DateTime.Now;
                        }

                        _Log.DebugFormat(
                            "RTFs migration (DF041182): next part of test step executions has been processed. {0} step executions have been migrated ({1} updated, in {2} executions). Commit is performed here. {3} step executions left to be processed.",
                            partialIds.Count, numberOfChangedStepExecutions, changedExecutionsIds.Count,idsLeftToBeModified.Count);
                        sessionScope.Commit();
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("RTFs migration (DF041182): exception occurred ", ex);
                    success = false;
                }
            }

            // Returns false if any batch failed, even though later batches were committed.
            if (!success)
            {
                _Log.WarnFormat("RTFs migration (DF041182): all {0} test step executions have been processed. Problems were found (see above)", ids.Count);
                return false;
            }

            _Log.DebugFormat("RTFs migration (DF041182): all {0} test step executions have been processed.", ids.Count);
            return true;
        }
    }
}
