/*
 * Converts each test case's former variable set into a spreadsheet TestData linked to that test
 * case, then removes the old set. Test case IDs with a TestCaseVariableSet link and
 * VarMigrationStatus 0 are read once in a read-only session. Each is then migrated in its own
 * read-write session and committed separately, with VarMigrationStatus set to 1 so a rerun skips
 * finished ones. Progress and an estimated remaining time are logged per test case, and the
 * private helpers run raw SQL inside the caller's session.
 */
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DtoMigration.Variables;
using aqua.Dto.TestData;
using aqua.Utils;
using DevExpress.Spreadsheet;
using log4net;
using Newtonsoft.Json;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide.Migration.Variables
{
    public class VariablesMigrator : IVariablesMigrator
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(VariablesMigrator));

        public void MigrateVariablesInProjectInOwnTransactions()
        {
            _Log.DebugFormat($"Starting migration of variables (aqua 17)");

            Stopwatch timer = Stopwatch.StartNew();

            IList<int> testCaseIDs;
            using (var session = new ReadOnlySessionScope())
            {
                IList<object> lists = session.Session.CreateSQLQuery(@"select Id from TestCase testCase where exists 
                  (select 1 from TestCaseVariableSet where TestCase_Id=testCase.Id) 
                  and testCase.VarMigrationStatus=0").List<Object>();

                if (lists.Count == 0)
                {
                    _Log.DebugFormat($"Nothing to migrate.");
                    return;
                }

                // Raw SQL returns untyped values, so the IDs are turned into ints through their
                // string form.
                testCaseIDs = lists.Select(o => int.Parse(o.ToString())).ToList();
            }
            _Log.DebugFormat("{0} of test cases to be migrated", testCaseIDs.Count);

            int testCaseProcessed = 0;
            foreach (var testCaseId in testCaseIDs)
            {
                testCaseProcessed++;
                // The first record is assumed to take 5 seconds; later ones use the average time
                // of the records finished so far. Example: on the 3rd of 10 after 20 seconds, 20 /
                // 2 gives 10 seconds.
                double timePerRecord = testCaseProcessed == 1 ? 5 : timer.Elapsed.TotalSeconds / (testCaseProcessed - 1);
                // The per-record time is floored at 3 seconds. Continuing the example, (10 - 3 -
                // 1) * 10 / 60 is exactly 1, so 1 minute is logged.
                int expectedMinutesLeft = (int)Math.Ceiling((testCaseIDs.Count - testCaseProcessed - 1) * Math.Max(timePerRecord, 3) / 60);
                _Log.DebugFormat("Migrating test case Id:{0} ({1} / {2}). Estimated remaining time: {3} minutes (finish at {4})", testCaseId, testCaseProcessed, testCaseIDs.Count, expectedMinutesLeft, DateTime.Now.AddMinutes(expectedMinutesLeft).ToLongTimeString());
                using (var session = new ReadWriteSessionScope())
                {
                    // search the id of the variable set

                    var query = session.Session.CreateSQLQuery(@"select testCaseVariableSet.VariableSet_Id 
                        from TestCaseVariableSet testCaseVariableSet
                        where testCaseVariableSet.TestCase_Id=:tcId");
                    query.SetInt32("tcId", testCaseId);

                    var varSetIdObj = query.UniqueResult<Object>();
                    // A test case without a linked variable set is just marked migrated with
                    // HasVariables 0 and committed on its own.
                    if (varSetIdObj == null)
                    {
                        UpdateTestCaseAlreadyMigrated(session.Session, testCaseId, false);
                        session.Commit();
                        continue;
                    }
                    int varSetId = int.Parse(varSetIdObj.ToString());

                    FormerVariableSet oldVariablesSet = session.Session.Get<FormerVariableSet>(varSetId);
                    // A Broken result throws, leaving this session without Commit and ending the
                    // whole loop; NoVariableSets skips the conversion but still deletes the old
                    // set and marks the test case migrated without variables.
                    var consistency = oldVariablesSet.ConsistencyCheckAndFix();
                    if (consistency == VariableSetValidationResult.Broken)
                        throw new Exception("Error during variable migration - consistency check faild for VariableSet.Id:" + varSetId + ", TestCase.Id:" + testCaseId);

                    bool ownerSaved = false;
                    if (consistency != VariableSetValidationResult.NoVariableSets)
                    {
                        // make a sorted list of value sets by name and sorted list of variables by name
                        IComparer<string> sortComparer = new NaturalSortComparer<string>();
                        // Value sets and variables are both sorted with NaturalSortComparer so row
                        // order, column order and the JSON lists built below all follow the same
                        // order.
                        List<FormerValueSet> valueSets = oldVariablesSet.ValueSets.OrderBy(vs => vs.Name, sortComparer)
                                                                                  .ToList();
                        List<FormerVariable> variables = oldVariablesSet.Variables.OrderBy(var => var.Name, sortComparer)
                                                                                  .ToList();

                        // convert to excel tabular test data
                        Workbook time = new Workbook();
                        time.CreateNewDocument();
                        Worksheet sheet = time.Worksheets.First();
                        Dictionary<string, int> varIndexesByName = new Dictionary<string, int>();
                        // Each variable name maps to its column; if two variables share a name,
                        // the later index wins.
                        for (int i = 0; i < variables.Count; i++)
                        {
                            varIndexesByName[variables[i].Name] = i;
                        }
                        for (int i = 0; i < valueSets.Count; i++)
                        {
                            foreach (var value in valueSets[i].Values)
                            {
                                // Value set i fills row i, and each value lands in its variable's
                                // column; a value whose variable name is not in the list throws
                                // KeyNotFoundException.
                                var varFixedIndex = varIndexesByName[value.Variable.Name];
                                sheet.Cells[i, varFixedIndex].SetValue(value.Data);
                            }
                        }
                        // add header now - after everything is sorted
                        int dataTopRow = valueSets.Count;
                        // The names are written one row below the data so AutoFit sizes the
                        // columns for them; that row is then removed, so the saved sheet holds
                        // only value rows.
                        for (int i = 0; i < variables.Count; i++)
                        {
                            sheet.Cells[dataTopRow, i].SetValue(variables[i].Name);
                        }
                        sheet.Columns.AutoFit(0, variables.Count + 1);
                        sheet.Rows.Remove(dataTopRow);

                        // The spreadsheet type goes with the Xlsx bytes stored in Data; value set
                        // names and GUIDs and variable names go into compact JSON.
                        Dto.TestData.TestData testData = new Dto.TestData.TestData { Type = TestDataType.Spreadsheet };
                        // transform former value sets
                        testData.ValueSetsJSON = JsonConvert.SerializeObject(valueSets.Select(vs => new TestDataValueSet { Name = vs.Name, Guid = vs.Guid })
                                                                         .ToArray(), Formatting.None);
                        // transform former variables
                        testData.VariablesJSON = JsonConvert.SerializeObject(variables.Select(v => new TestDataVariable { Name = v.Name })
                                                                             .ToArray(), Formatting.None);

                        using (MemoryStream ms = new MemoryStream())
                        {
                            time.SaveDocument(ms, DocumentFormat.Xlsx);
                            testData.Data = ms.ToArray();
                        }
                        // BeforeSave gets the test case's last editor, loaded as a User by the ID
                        // from GetTCLastEditor.
                        testData.BeforeSave(session.Session.Load<Dto.User>(GetTCLastEditor(session.Session, testCaseId)));

                        // save the new data with the current TC as owner
                        int tdId = (int)session.Session.Save(testData);

                        // link TC testdata
                        InsertIntoTestCaseTestData(session.Session, testCaseId, tdId);
                        // Records that a TestData now exists for this test case, which becomes its
                        // HasVariables flag.
                        ownerSaved = true;

                        // convert excution default value-set if valid
                        Dto.TestCases.TestCaseExecutionDefaults testCaseDefaults = TestCaseDataManager.GetTestCaseExecutionDefaults(testCaseId);
                        // A default value set is stored by name; it is mapped to the GUID of the
                        // same-named value set, or to null when no such name exists.
                        if (testCaseDefaults != null && testCaseDefaults.ValueSet != null)
                        {
                            string oldValueSet = testCaseDefaults.ValueSet;
                            FormerValueSet newValueSet = valueSets.FirstOrDefault(vs => vs.Name == oldValueSet);
                            testCaseDefaults.ValueSet = newValueSet == null ? null : newValueSet.Guid;

                            _Log.DebugFormat("TestCaseDefaults of test case Id:{0} converted. ValueSet mappend '{1}'->'{2}'", testCaseId, oldValueSet, testCaseDefaults.ValueSet);
                        }

                    }

                    // The old set is deleted and the link row removed on every path that reaches
                    // here, whether or not data was converted.
                    session.Session.Delete(oldVariablesSet);
                    DeleteInTestCaseVariableSet(session.Session, testCaseId);
                    UpdateTestCaseAlreadyMigrated(session.Session, testCaseId, ownerSaved);

                    // One Commit per test case keeps the new TestData, the link, the deletion and
                    // the status update together.
                    session.Commit();
                }

            }
            _Log.DebugFormat("Migration of variables finished in {0} seconds.", timer.Elapsed.TotalSeconds);



        }
        /// <summary>
        /// Delete tuple TestCaseVariableSet with testCaseId.
        /// </summary>
        /// <returns>number of deleted tuple</returns>
        private int DeleteInTestCaseVariableSet(ISession session, int testCaseId)
        {
            // Removes all link rows for the test case and returns how many were deleted; the
            // caller ignores the count.
            var query = session.CreateSQLQuery("delete from TestCaseVariableSet where TestCase_Id=:tcId");
            query.SetInt32("tcId", testCaseId);
            return query.ExecuteUpdate();
        }

        private void InsertIntoTestCaseTestData(ISession session, int testCaseId, int testDataId)
        {
            // Writes the row linking the test case to the saved TestData ID.
            var query = session.CreateSQLQuery("insert into TestCaseTestData(TestCaseId, TestDataId) values (:tcId, :tdId)");
            query.SetInt32("tcId", testCaseId);
            query.SetInt32("tdId", testDataId);
            query.ExecuteUpdate();
        }

        private int GetTCLastEditor(ISession session, int testCaseId)
        {
            var query = session.CreateSQLQuery("select baseObject.LastEditorId from BaseObject baseObject where baseObject.Id=:id");
            query.SetInt32("id", testCaseId);
            // A missing BaseObject row makes UniqueResult return null and the ToString call throw.
            return int.Parse(query.UniqueResult().ToString());
        }


        /// <summary>
        /// Update the test case to say it has been migrated.
        /// </summary>
        private void UpdateTestCaseAlreadyMigrated(ISession session, int testCaseId, bool hasVariables)
        {
            var query = session.CreateSQLQuery("update TestCase set VarMigrationStatus=1, HasVariables=:hasVariables where Id=:tcId");
            query.SetInt32("tcId", testCaseId);
            // The bool is stored as 1 or 0; VarMigrationStatus 1 keeps the test case out of the
            // start query.
            query.SetInt32("hasVariables", hasVariables ? 1 : 0);
            query.ExecuteUpdate();
        }


    }
}
