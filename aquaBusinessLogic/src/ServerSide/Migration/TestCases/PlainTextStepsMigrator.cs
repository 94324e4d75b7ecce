/*
 * Fills the plain-text copies of test step descriptions and expected results from their RTF
 * originals, for steps flagged with ReqPlainTextMigr. The base migrator is given the flagged step
 * IDs, a chunk size of 100 and a per-chunk routine. Each chunk loads its steps from the current
 * NHibernate session, converts them through the injected IRtfHelper, and clears the flag so the
 * step is not found again.
 */
using aqua.DataAccess;
using aqua.Dto.TestCases;
using aqua.Utils;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System;

namespace aqua.BusinessLogic.ServerSide.Migration.TestCases
{
    public class PlainTextStepsMigrator : AbstractMigrator<int>, IPlainTextStepsMigrator
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(PlainTextStepsMigrator));

        private readonly IRtfHelper _rtfHelper;

        public PlainTextStepsMigrator(IRtfHelper rtfHelper)
        {
            // A null helper fails at construction rather than on the first conversion.
            _rtfHelper = rtfHelper ?? throw new ArgumentNullException("rtfHelper");
        }

        protected override string Description { get { return "test steps plain text correction"; } }

        protected override int ChunkSize { get { return 100; } }

        protected override IList<int> FindItemsToMigrate()
        {
            var Session = NHibernateHelper.GetCurrentSession();
            return Session.Query<TestStep>().Where(ts => ts.ReqPlainTextMigr)
                                            .Select(ts => ts.Id)
                                            .ToList();
        }

        protected override bool PerformMigrationChunk(IList<int> chunk)
        {
            var Session = NHibernateHelper.GetCurrentSession();
            int updatedCount = 0;
            foreach (int testStepId in chunk)
            {
                TestStep testStep = Session.Get<TestStep>(testStepId);
                try
                {
                    bool updated = false;
                    // Only an empty plain-text field with non-empty RTF is converted, so existing
                    // plain text is never overwritten.
                    if (string.IsNullOrEmpty(testStep.DescriptionPlainText) && !string.IsNullOrEmpty(testStep.Description))
                    {
                        testStep.DescriptionPlainText = ConvertRTFtoPlainText(testStep.Description);
                        updated = true;
                    }
                    if (string.IsNullOrEmpty(testStep.ExpectedResultsPlainText) && !string.IsNullOrEmpty(testStep.ExpectedResults))
                    {
                        testStep.ExpectedResultsPlainText = ConvertRTFtoPlainText(testStep.ExpectedResults);
                        updated = true;
                    }
                    if (updated)
                        updatedCount++;

                    // The flag is cleared even when neither field needed conversion, so such steps
                    // drop out of later FindItemsToMigrate results without being counted as
                    // updated.
                    testStep.ReqPlainTextMigr = false;
                }
                catch (Exception ex)
                {
                    _Log.ErrorFormat("Could not update plain text in TestStep.Id:{0}: {1}", testStep.Id, ex.Message);
                    // Rethrowing ends the chunk at the first failing step.
                    throw;
                }
            }
            _Log.DebugFormat("Migration ({0}): {1} test steps processed in this chunk, {2} of them have been updated.", Description, chunk.Count, updatedCount);
            return true;
        }

        private string ConvertRTFtoPlainText(string rtf)
        {
            return _rtfHelper.ExtractPlainText(rtf);
        }
    }
}
