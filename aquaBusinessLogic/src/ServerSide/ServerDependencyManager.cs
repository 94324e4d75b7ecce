using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.Dto;
using aqua.LazyLoadSupport;
using aqua.Dto.Requirements;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;
using aqua.Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using NHibernate.Criterion;
using NHibernate;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using System.Text;
using log4net;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Class to handle all operations related to managing dependency objects
    /// </summary>
    public class ServerDependencyManager : IServerDependencyManager
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerDependencyManager));
        private readonly ITestCaseDataManager _testCaseDataManager;

        /// <summary>
        /// The test case data manager is used only to read test data when updating referenced
        /// links.
        /// </summary>
        public ServerDependencyManager(ITestCaseDataManager testCaseDataManager)
        {
            _testCaseDataManager = testCaseDataManager;
        }

        /// <summary>
        /// Saves a dependency. If a dependency already exists between the given to items dependency type will be overwriten.
        /// If the given dependency is transient the reference dependency will be used, if there is one, and the attributes
        /// will be overwritten with the ones from the given dependency.
        /// 
        /// If the reference given to dependency is not initialized it will be loaded and updated otherwise the given reference
        /// are used directly. This must be considered by the frontend. If a transient dependency is loaded, modified and than
        /// saved (the etc also the itemA or itemB needs to be reloaded)
        /// 
        /// If a dependency already exists between the two items the new dependency type is ignored and the existing is used.
        /// </summary>
        /// <param name="_dependency">Dependency to save</param>
        /// <returns>DependencySaveResult including the new and eventually existing and changed dependency. Every dependency exist only onece so
        /// if a dependency already exist the new one wont be saved. Instead the existing will be used.</returns>
        public static DependencySaveResult SaveDependency(Dependency _dependency)
        {
            // Only this overload checks for a link to itself. The overload with the flag is also
            // used directly by the copy methods.
            if (_dependency.ItemA.Id == _dependency.ItemB.Id)
            {
                throw new ArgumentException(String.Format("A dependency between the items {0} and {1} cannot be created. The item cannot be dependent on itself.", _dependency.ItemA, _dependency.ItemB));
            }
            return SaveDependency(_dependency, true);
        }

        /// <summary>
        /// See SaveDependency(Dependency _dependency) for more information about the identity handling.
        /// </summary>
        /// <param name="_dependency">Dependency to save</param>
        /// <param name="_increaseOperationNumber">Determines whether or not the operation number should be increased for the items in the dependency</param>
        /// <returns>DependencySaveResult including the new and eventually existing and changed dependency. Every dependency exist only onece so
        /// if a dependency already exist the new one wont be saved. Instead the existing will be used.</returns>
        public static DependencySaveResult SaveDependency(Dependency _dependency, bool _increaseOperationNumber)
        {
            //required for profiling NHibernate queries (not being used in production at the moment)
            long curTicks = DateTime.Now.Ticks;

            ISession currSession = NHibernateHelper.GetCurrentSession();

            // Refetch dependency by it's defining attributes because it might have a new type and not be found by it's id.
            // Delete duplicates in DB

            IList<Dependency> deps = DependencyDataManager.GetDependenciesByItemsBidirectional(_dependency.ItemA.Id, _dependency.ItemB.Id);
            // The lookup is bidirectional, so A->B and B->A are one link. The first row returned
            // is kept and every further row is deleted.
            Dependency firstDependency = null;
            foreach (Dependency dep in deps)
            {
                if (firstDependency == null)
                {
                    firstDependency = dep;
                }
                else
                {
                    currSession.Delete(dep);
                }
            }

            var result = new DependencySaveResult();

            if (firstDependency != null)
            {
                // A type change is refused only for automatically managed types. Saving with the
                // same type always passes.
                if (firstDependency.DependencyType != _dependency.DependencyType && !DependencyTypeUtils.CanModifyDependencyOfType(firstDependency.DependencyType))
                    throw new ArgumentException("Cannot modify dependency of type " + firstDependency.DependencyType + " because it is automatically managed");

                // The clone is taken before the overwrite below, so OldDependency holds the
                // previous items and type.
                result.OldDependency = firstDependency.Clone<Dependency>();

                // The stored direction follows the argument, so an existing B->A link becomes A->B
                // here.
                firstDependency.ItemA = _dependency.ItemA;
                firstDependency.ItemB = _dependency.ItemB;
                firstDependency.DependencyType = _dependency.DependencyType;
                currSession.SaveOrUpdate(firstDependency);

                result.NewDependency = firstDependency;

                // This early return changes no HasDependency, test coverage or operation number.
                return result;
            }

            // Uninitialized proxies are evicted and reloaded, and initialized ones are fetched
            // through Get. Either way HasDependency is set on the instance the current session
            // holds.
            if (!LazyLoadHelper.IsInitialized(_dependency.ItemA))
            {
                _dependency.ItemA = NHibernateHelper.EvictAndReGet(currSession, _dependency.ItemA, _dependency.ItemA.Id);
            }
            else
            {
                _dependency.ItemA = currSession.Get<aquaThinBaseObject>(_dependency.ItemA.Id);
            }

            _dependency.ItemA.HasDependency = true;
            if (!LazyLoadHelper.IsInitialized(_dependency.ItemB))
            {
                _dependency.ItemB = NHibernateHelper.EvictAndReGet(currSession, _dependency.ItemB, _dependency.ItemB.Id);
            }
            else
            {
                _dependency.ItemB = currSession.Get<aquaThinBaseObject>(_dependency.ItemB.Id);
            }
            _dependency.ItemB.HasDependency = true;

            currSession.SaveOrUpdate(_dependency);

            var depHelp = new DependencyHelper(currSession);
            // This runs only for a newly saved link, after SaveOrUpdate.
            depHelp.UpdateDependentRequirementsHasTestCoverage(_dependency);

            // The copy and recreate methods in this class pass false.
            if (_increaseOperationNumber)
            {
                BaseObjectDataManager.IncreaseBaseObjectOperationNumber(_dependency.ItemA.Id);
                BaseObjectDataManager.IncreaseBaseObjectOperationNumber(_dependency.ItemB.Id);
            }

            result.NewDependency = _dependency;

            return result;
        }

        /// <summary>
        /// Unlike SaveDependency, this performs no self-link or managed-type check and no
        /// HasDependency or coverage update. It always bumps both items and returns the argument,
        /// even when an existing row was reused.
        /// </summary>
        public static Dependency SaveDependencyWithoutHasDependency(Dependency _dependency)
        {
            ISession currSession = NHibernateHelper.GetCurrentSession();

            // Refetch dependency by it's defining attributes because it might have a new type and not be found by it's id.
            // Delete duplicates in DB
            IList<Dependency> deps = DependencyDataManager.GetDependenciesByItemsBidirectional(_dependency.ItemA.Id, _dependency.ItemB.Id);
            Dependency firstDependency = null;
            foreach (Dependency dep in deps)
            {
                if (firstDependency == null)
                {
                    firstDependency = dep;
                }
                else
                {
                    currSession.Delete(dep);
                }
            }
            if (firstDependency != null)
            {
                firstDependency.ItemA = _dependency.ItemA;
                firstDependency.ItemB = _dependency.ItemB;
                firstDependency.DependencyType = _dependency.DependencyType;
                currSession.SaveOrUpdate(firstDependency);
            }
            else
            {
                currSession.SaveOrUpdate(_dependency);
            }

            // Update the dependents' version/operation number
            BaseObjectDataManager.IncreaseBaseObjectOperationNumber(_dependency.ItemA.Id);
            BaseObjectDataManager.IncreaseBaseObjectOperationNumber(_dependency.ItemB.Id);

            return _dependency;
        }


        public static void BatchUpdateDependenciesTestScenario2TestCases( int _testScenarioId , IList<int> _addedTestCases , IList<int> _removedTestCases , ISet<int> _currentTestCaseIds )
        {
            ISession currSession = NHibernateHelper.GetCurrentSession();
            FlushMode fm = currSession.FlushMode;
            try
            {
                // Commit flush mode stops NHibernate from flushing pending entity changes in
                // between the raw SQL statements below. The finally block flushes once and
                // restores the caller's mode, even when an exception is thrown.
                currSession.FlushMode = FlushMode.Commit;

                var depHelp = new DependencyHelper(currSession);

                /* Inspect which dependencies we will need to remove and which we already have */
                var existingDependenciesBetweenScen2TCByIds = new Dictionary<KeyValuePair<int, int>, int>();
                var allTCIdsFromScen = new List<int>();
                allTCIdsFromScen.AddRange(_addedTestCases);
                allTCIdsFromScen.AddRange(_removedTestCases);
                // Ids are queried in chunks of 100 to keep the OR clause bounded. Removed ids are
                // included so their link ids are known for the deletes below.
                foreach (var sublist in CollectionsUtil.SplitIntoSublists(100, allTCIdsFromScen))
                {
                    // The (1=0) seed lets every pair start with OR. Each id adds both directions,
                    // so a chunk of 100 ids yields 200 pair conditions.
                    StringBuilder sb = new StringBuilder("SELECT Id, ItemA_Id, ItemB_Id FROM Dependency WHERE (1=0)");
                    foreach (var tcId in sublist)
                        sb.AppendFormat(" OR (ItemA_Id={0} AND ItemB_Id={1}) OR (ItemA_Id={1} AND ItemB_Id={0})", _testScenarioId, tcId);
                    var res = NHibernateHelper.GetCurrentSession().CreateSQLQuery(sb.ToString()).List();
                    foreach (object[] row in res)
                        existingDependenciesBetweenScen2TCByIds[new KeyValuePair<int, int>(int.Parse(row[1].ToString()), int.Parse(row[2].ToString()))] = int.Parse(row[0].ToString());
                }

                /* We add dependencies with SQL, as HiLo on Dependency causes conflicts because it is also used by another session on a different thread which is accessing this via SaveDependency */

                /* Create new dependencies */
                foreach (int addedTCId in _addedTestCases)
                {
                    var addedScen2TCKVP = new KeyValuePair<int,int>(_testScenarioId, addedTCId);
                    var idxAdded1 = existingDependenciesBetweenScen2TCByIds.ContainsKey(addedScen2TCKVP);
                    var addedTC2Scen = new KeyValuePair<int, int>(addedTCId, _testScenarioId);
                    var idxAdded2 = existingDependenciesBetweenScen2TCByIds.ContainsKey(addedTC2Scen);

                    // A link in either direction counts as existing, whatever its type. New rows
                    // always store the scenario as ItemA.
                    if (!(idxAdded1 || idxAdded2))
                    {
                        string sqlAdd;
                        // On Oracle the id comes from the sequence. Elsewhere the insert leaves Id
                        // out, so the database generates it.
                        if (NHibernateHelper.IsRunningOnOracle(currSession))
                            sqlAdd = string.Format(@"INSERT INTO Dependency (Id, DependencyTypeId, ItemA_Id, ItemB_Id) VALUES ({0},{1},{2},{3})", @"DEPENDENCY_ID_SEQ.nextval", (int)DependencyType.Scenario2TC, _testScenarioId, addedTCId);
                        else
                            sqlAdd = string.Format(@"INSERT INTO Dependency (DependencyTypeId, ItemA_Id, ItemB_Id) VALUES ({0},{1},{2})", (int)DependencyType.Scenario2TC, _testScenarioId, addedTCId);
                        NHibernateHelper.GetCurrentSession().CreateSQLQuery(sqlAdd).ExecuteUpdate();
                    }
                }

                /* Remove dependencies */
                foreach (int removedTCId in _removedTestCases)
                {
                    // Only remove again if the test case has not been readded
                    if (_currentTestCaseIds.Contains(removedTCId))
                        continue;

                    var removedScen2TCKVP = new KeyValuePair<int, int>(_testScenarioId, removedTCId);
                    var removedTC2ScenKVP = new KeyValuePair<int, int>(removedTCId, _testScenarioId);
                    var idxRemoved1 = existingDependenciesBetweenScen2TCByIds.ContainsKey(removedScen2TCKVP);
                    var idxRemoved2 = existingDependenciesBetweenScen2TCByIds.ContainsKey(removedTC2ScenKVP);


                    // Both directions are deleted if both exist.
                    if (idxRemoved1 || idxRemoved2)
                    {
                        if (idxRemoved1)
                        {
                            int depIdToRem = existingDependenciesBetweenScen2TCByIds[removedScen2TCKVP];
                            // The type filter leaves a link of another type between the same items
                            // in place. Zero deleted rows is tolerated; more than one throws.
                            string sqlRem = string.Format(@"DELETE FROM Dependency WHERE Id={0} and DependencyTypeId={1}", depIdToRem, (int)DependencyType.Scenario2TC);
                            int res = NHibernateHelper.GetCurrentSession().CreateSQLQuery(sqlRem).ExecuteUpdate();
                            if (res > 1)
                                throw new Exception("Exception occurred when removing dependency (TS2TC). Result: " + res + " DepId: " + depIdToRem);
                        }

                        if (idxRemoved2)
                        {
                            int depIdToRem = existingDependenciesBetweenScen2TCByIds[removedTC2ScenKVP];
                            string sqlRem = string.Format(@"DELETE FROM Dependency WHERE Id={0} and DependencyTypeId={1}", depIdToRem, (int)DependencyType.Scenario2TC);
                            int res = NHibernateHelper.GetCurrentSession().CreateSQLQuery(sqlRem).ExecuteUpdate();
                            if (res > 1)
                                throw new Exception("Exception occurred when removing dependency (TC2TS). Result: " + res + " DepId: " + depIdToRem);
                        }
                    }
                }
                
                /* Update has dependency for the added items */
                foreach (var sublist in CollectionsUtil.SplitIntoSublists(100, _addedTestCases))
                {
                    string qry = @"update BaseObject set HasDependency=:hasDependency, OperationNumber=OperationNumber + 1 where id in (:Ids)";
                    ISQLQuery query = NHibernateHelper.GetCurrentSession().CreateSQLQuery(qry);
                    query.SetParameterList("Ids", sublist);
                    query.SetBoolean("hasDependency", true);
                    int res = query.ExecuteUpdate();
                    // An id that matches no row, or appears twice in one chunk, makes the count
                    // differ and throws.
                    if (res != sublist.Count)
                        throw new Exception("Exception occurred when updating HasDependency (added). Result: " + res + " (expected: " + sublist.Count + ")");
                }

                /* Update has dependency for the removed items */

                foreach (var removedTCId in _removedTestCases)
                {
                    // Every removed id is recalculated, including ones skipped above because they
                    // were re-added.
                    string qry = @"update BaseObject set HasDependency=:UpdatedHasDependency, OperationNumber=OperationNumber + 1 where id=:Id";
                    var updatedHasDep = depHelp.CalculateHasDependencyOnObjectSave(removedTCId);
                    ISQLQuery query = NHibernateHelper.GetCurrentSession().CreateSQLQuery(qry);
                    query.SetInt32("Id", removedTCId);
                    query.SetBoolean("UpdatedHasDependency", updatedHasDep ? true : false);
                    int res = query.ExecuteUpdate();
                    // Exactly one row must match each removed id.
                    if (res != 1)
                        throw new Exception("Exception occurred when updating HasDependency (removed). Result: " + res + " TcId: " + removedTCId);
                }
            }
            finally
            {
                // This flush runs in finally, so it also happens when an exception escapes.
                currSession.Flush();
                currSession.FlushMode = fm;
            }
        }

        /// <summary>
        /// Specialized method to update dependencies when a Test Case changes, doing operations in batches on the DB in order to speed-up performance.
        /// This method assumes only one test case is being updated in a distinct Session, so it is not optimized to handle dependencies to multiple nestedTCs.
        /// </summary>
        /// <param name="tc">Test Case whose nested test case references will be updated.</param>
        /// <param name="_currentNestedTestCaseIds">Nested Test Cases that exist in the Test Case, after saving it.</param>
        public static void BatchUpdateDependenciesTestCaseToNested(TestCase tc, IList<int> _currentNestedTestCaseIds)
        {
            ISession currSession = NHibernateHelper.GetCurrentSession();

            // Inspect which dependencies we will need to remove and which we already have 
            var depInfo = DependencyDataManager.GetFirstLevelDependencyInfoByObject(tc.Id);
            
            var currentNestedTestCaseIdsSet = new HashSet<int>(_currentNestedTestCaseIds);
            // Despite the name, this collects the links to delete. These are nested links from tc
            // to items that are no longer nested, plus links of any other type that touch a
            // currently nested item. Example: tc 10 with nested [20] and links 10->20 nested,
            // 10->30 nested, 10->20 copied-from keeps only 10->20 nested.
            var validExistingDependencies = depInfo.Where(dep => 
            {
                bool isTestCase2NestedDep = dep.DependencyType == DependencyType.TestCase2NestedTestCase && dep.ItemA.Id == tc.Id && !currentNestedTestCaseIdsSet.Contains(dep.ItemB.Id);
                bool isOtherDep = (currentNestedTestCaseIdsSet.Contains(dep.ItemA.Id) || currentNestedTestCaseIdsSet.Contains(dep.ItemB.Id)) && dep.DependencyType != DependencyType.TestCase2NestedTestCase;
                return isTestCase2NestedDep || isOtherDep;
            }).ToList();

            var validExistingDependenciesNested = depInfo.Where(dep => dep.DependencyType == DependencyType.TestCase2NestedTestCase && dep.ItemA.Id == tc.Id).ToList();
            // This also holds the links that are about to be deleted. The union below therefore
            // includes items that just lost their nested link, so their flag is recalculated too.
            // ToDictionary throws if tc has two nested links to the same item.
            var validExistingDependenciesNestedTCById = validExistingDependenciesNested.ToDictionary(dep => dep.ItemB.Id);
            
            // remove invalid dependencies
            foreach (var invalidDep in validExistingDependencies)
                currSession.Delete(invalidDep);
            // The flush sends the deletes to the database before new links are inserted and flags
            // are recalculated.
            currSession.Flush();

            foreach (var nestedId in _currentNestedTestCaseIds.Distinct().Where(nestedTCId => !validExistingDependenciesNestedTCById.ContainsKey(nestedTCId)))
            {
                var dep = new Dependency();
                dep.ItemA = tc;
                dep.ItemB = BaseObjectDataManager.GetThinBaseObject(nestedId);
                dep.DependencyType = DependencyType.TestCase2NestedTestCase;
                currSession.SaveOrUpdate(dep);
                // Only newly linked items are bumped. tc's own operation number is not changed
                // here.
                BaseObjectDataManager.IncreaseBaseObjectOperationNumber(nestedId);
            }

            // Items linked before and after are recalculated as well, not just the changes.
            var allIds = _currentNestedTestCaseIds.Union(validExistingDependenciesNestedTCById.Keys).Distinct().ToList();
            var depHelp = new DependencyHelper(currSession);
            foreach (var nestedId in allIds)
            {
                var item = BaseObjectDataManager.GetThinBaseObject(nestedId);
                // The flag is set on the loaded object, not through SQL.
                item.HasDependency = depHelp.CalculateHasDependencyOnObjectSave(nestedId);
            }

            // tc is recalculated last, after all link changes.
            tc.HasDependency = depHelp.CalculateHasDependencyOnObjectSave(tc.Id);
        }

        /// <summary>
        /// Specialized method to update dependencies when a Test Case changes, doing operations in batches on the DB in order to speed-up performance.
        /// This method assumes only one test case is being updated in a distinct Session, so it is not optimized to handle dependencies to multiple referenced TCs.
        /// </summary>
        /// <param name="tc">Test Case whose references to test cases owning its test data will be updated. Must already be saved.</param>
        public void BatchUpdateDependenciesTestCaseToRefrencedTestData(TestCase tc)
        {
            ISession currSession = NHibernateHelper.GetCurrentSession();

            // An unsaved test case has Id 0, and its links could not be matched by id.
            if (tc.Id == 0)
                throw new ArgumentException("Not possible to update references for a transient test case. TC must be saved first.");

            var testDataSet = _testCaseDataManager.GetTestDataSetInfo(tc.Id);
            // No test data set is treated as no references, so all referenced links of tc are
            // removed.
            IList<TestDataInfo> testDataInfo = testDataSet == null ? Array.Empty<TestDataInfo>() : testDataSet.TestDataList;

            // Owners equal to tc itself and test data without an owner create no link.
            var currentlyReferencedTestCases = testDataInfo.Where(td => td.OwnerItemId.HasValue && td.OwnerItemId.Value != tc.Id)
                .Select(td => td.OwnerItemId.Value).ToHashSet();

            var depInfo = DependencyDataManager.GetFirstLevelDependencyInfoByObject(tc.Id);

            // Despite the name, this collects the links to delete. These are referenced links from
            // tc to owners no longer referenced, plus links of any other type that touch a
            // currently referenced owner.
            var validExistingDependencies = depInfo.Where(dep =>
            {
                bool isTestCase2ReferencedTestCaseDep = dep.DependencyType == DependencyType.TestCase2ReferencedTestCase && dep.ItemA.Id == tc.Id && !currentlyReferencedTestCases.Contains(dep.ItemB.Id);
                bool isOtherDep = (currentlyReferencedTestCases.Contains(dep.ItemA.Id) || currentlyReferencedTestCases.Contains(dep.ItemB.Id)) && dep.DependencyType != DependencyType.TestCase2ReferencedTestCase;
                return isTestCase2ReferencedTestCaseDep || isOtherDep;
            }).ToList();

            var validExistingDependenciesReferenced = depInfo.Where(dep => dep.DependencyType == DependencyType.TestCase2ReferencedTestCase && dep.ItemA.Id == tc.Id).ToList();
            // This also contains the links being deleted, so the union below recalculates owners
            // that lost their reference. ToDictionary throws if tc has two referenced links to the
            // same item.
            var validExistingDependenciesReferencedTCById = validExistingDependenciesReferenced.ToDictionary(dep => dep.ItemB.Id);

            // remove invalid dependencies
            foreach (var invalidDep in validExistingDependencies)
                currSession.Delete(invalidDep);
            // The flush sends the deletes to the database before new links are inserted and flags
            // are recalculated.
            currSession.Flush();

            foreach (var refTCId in currentlyReferencedTestCases.Where(refTCId => !validExistingDependenciesReferencedTCById.ContainsKey(refTCId)))
            {
                var dep = new Dependency();
                dep.ItemA = tc;
                dep.ItemB = BaseObjectDataManager.GetThinBaseObject(refTCId);
                dep.DependencyType = DependencyType.TestCase2ReferencedTestCase;
                currSession.SaveOrUpdate(dep);
                BaseObjectDataManager.IncreaseBaseObjectOperationNumber(refTCId);
            }

            var allIds = currentlyReferencedTestCases.Union(validExistingDependenciesReferencedTCById.Keys).Distinct().ToList();
            var depHelp = new DependencyHelper(currSession);
            foreach (var nestedId in allIds)
            {
                var item = BaseObjectDataManager.GetThinBaseObject(nestedId);
                item.HasDependency = depHelp.CalculateHasDependencyOnObjectSave(nestedId);
            }

            // tc is recalculated last, after all link changes.
            tc.HasDependency = depHelp.CalculateHasDependencyOnObjectSave(tc.Id);
        }

        /// <summary>
        /// Deletes a dependency
        /// </summary>
        /// <param name="_id">Id of the dependency</param>
        public static void DeleteDependency(int _id)
        {
            ISession currSession = NHibernateHelper.GetCurrentSession();
            // Reget the dependency because it could just updated and the the old one must be deleted
            var dep = DependencyDataManager.GetDependency(_id);
            // An unknown id does nothing.
            if (dep != null)
                currSession.Delete(dep);
        }

        /// <summary>
        /// Deletes all dependencies for a given item. All attributes of the items involved in a deleted dependency must be recalulacted.
        /// </summary>
        /// <param name="_id">Id of the item to delete all dependencies</param>
        public static void DeleteDependenciesForObject(int _id)
        {
            ISession currSession = NHibernateHelper.GetCurrentSession();
            var depHelp = new DependencyHelper(currSession);
            IList<Dependency> dependencies = DependencyDataManager.GetDependencyInfoByObject(_id, true);
            foreach (Dependency dependency in dependencies)
            {
                // Find the item we need to determine the HasDependency of
                aquaThinBaseObject otherItem = dependency.ItemA.Id == _id ? dependency.ItemB : dependency.ItemA;

                // Update the version numbers of the item sides so they recognize a change
                BaseObjectDataManager.IncreaseBaseObjectOperationNumber(dependency.ItemA.Id);
                BaseObjectDataManager.IncreaseBaseObjectOperationNumber(dependency.ItemB.Id);

                // The delete comes before the recalculation of the other side.
                currSession.Delete(dependency);

                otherItem.HasDependency = depHelp.CalculateHasDependencyForObject(otherItem);
            }
        }

        /// <summary>
        /// Deletes a dependency between two items. This metod also special for updating a test scenario over the
        /// business object and not over the backbone calls. Because of that the hasDeoendency attrbute also has to be
        /// updated. The calculation is depending on the save action. For test scenario we only need to worry about
        /// removing a dependency from the test scenario context. Because of the naming of methods in the method
        /// HasDependencyOnObjectSave in which direction is calculated, the given from the function are swaped before
        /// the call. This could lead to confusion.
        /// </summary>
        /// <param name="_tcId">Id of the test case</param>
        /// <param name="_testScenarioId">Id of the test scenario</param>
        public static void DeleteDependencyForTestScenarioSave(int _tcId, int _testScenarioId)
        {
            ISession currSession = NHibernateHelper.GetCurrentSession();
            var depHelp = new DependencyHelper(currSession);

            // Refasked by attributes because if new type is choosen it could not be found by id.
            // Delete duplicates in DB
            IList<Dependency> deps = DependencyDataManager.GetDependenciesByItemsBidirectional(_testScenarioId, _tcId);
            Dependency firstDependency = null;
            foreach (Dependency dep in deps)
            {
                if (firstDependency == null)
                {
                    firstDependency = dep;
                }
                else
                {
                    currSession.Delete(dep);
                }
            }

            // If no link exists, nothing is changed and no operation number is bumped.
            if (firstDependency != null)
            {
                BaseObjectDataManager.IncreaseBaseObjectOperationNumber(firstDependency.ItemA.Id);
                BaseObjectDataManager.IncreaseBaseObjectOperationNumber(firstDependency.ItemB.Id);

                currSession.Delete(firstDependency);

                // In case of TestScenario save the hasDependency has to be recalculated in case the itme selecte for update
                // is not the one which dependencies are deleted.
                if (firstDependency.ItemA.Id == _testScenarioId)
                {
                    // This means also updating the HasDependency for the TC which is removed from the sceanrion
                    firstDependency.ItemB.HasDependency = depHelp.CalculateHasDependencyForObject(firstDependency.ItemB);

                    currSession.Evict(firstDependency.ItemA);
                }
                else
                {
                    // Here the scenario is ItemB, so the test case is ItemA.
                    firstDependency.ItemA.HasDependency = depHelp.CalculateHasDependencyForObject(firstDependency.ItemA);

                    currSession.Evict(firstDependency.ItemB);
                }
            }
        }

        /// <summary>
        /// Recalculates all dependencies for a given item. This must be done if an item is moved to or restored from
        /// recycle bin. All attributes of the items involved in a deleted dependency must be recalulacted.
        /// </summary>
        /// <param name="_mainItem">Item to update all dependencies for</param>
        public static void RecalculateDependenciesForObject(aquaThinBaseObject _mainItem)
        {
            ISession currSession = NHibernateHelper.GetCurrentSession();
            var depHelp = new DependencyHelper(currSession);
            IList<Dependency> dependencies = DependencyDataManager.GetDependencyInfoByObject(_mainItem.Id, true);
            foreach (Dependency dependency in dependencies)
            {
                // Find the item we need to determine the HasDependency of
                aquaThinBaseObject otherItem = dependency.ItemA.Id == _mainItem.Id ? dependency.ItemB : dependency.ItemA;
                aquaBaseObject otherItemObject = BaseObjectDataManager.GetBaseObject(otherItem.Id);

                // The proxy is evicted and reloaded so the casts and type checks below see the
                // real object.
                if (!LazyLoadHelper.IsInitialized(otherItemObject))
                {
                    otherItemObject = NHibernateHelper.EvictAndReGet(currSession, otherItemObject, otherItemObject.Id);
                }

                // Try not updating the item as it would shange it version and therefore force a reload on client side.
                // Only update dependency if other item is not deleted (and that we are not already removing this dependency)
                if (!((aquaThinBaseObject)otherItemObject).InRecycleBin)
                {
                    // All the dependency to items will have HasDependency=true. Important keeping this here because
                    // DependencyHelper.CalculateHasDependencyForObject doesnt calculate this!
                    if (_mainItem.InRecycleBin)
                    {
                        ((aquaThinBaseObject)otherItemObject).HasDependency = depHelp.CalculateHasDependencyForObject(otherItemObject);
                    }
                    else
                    {
                        ((aquaThinBaseObject)otherItemObject).HasDependency = true;
                    }

                    // Make sure to update HasTestCoverage if requirement has been updated
                    if (otherItemObject is Requirement otherItemRequirement)
                    {
                        otherItemRequirement.HasTestCoverage = depHelp.CalculateHasTestCoverage(otherItemObject.Id);
                    }

                    BaseObjectDataManager.IncreaseBaseObjectOperationNumber(otherItemObject.Id);
                }
            }

            // The main item is always recalculated and bumped, whether or not it has links.
            _mainItem.HasDependency = depHelp.CalculateHasDependencyForObject(_mainItem);

            // Make sure to update HasTestCoverage if requirement has been updated
            if (_mainItem is Requirement requirement)
            {
                requirement.HasTestCoverage = depHelp.CalculateHasTestCoverage(_mainItem.Id);
            }

           BaseObjectDataManager.IncreaseBaseObjectOperationNumber(_mainItem.Id);
        }

        /// <summary>
        /// Creates dependencies between two items.
        /// </summary>
        /// <param name="_original">List of the orgin items</param>
        /// <param name="_copies">Map between object ids and copies</param>
        public static void CreateDependenciesToCopies(IList<aquaBaseObject> _original, IDictionary<int, aquaBaseObject> _copies)
        {
            bool createCopyDependencies = true;

            // In unit test the appSettings is null, not sure why
            if (ConfigurationManager.AppSettings["CreateCopyDependencies"] != null)
            {
                // Boolean.TryParse sets the flag to false when the value cannot be parsed, so a
                // present but unreadable setting such as "yes" turns copy links off. Only a
                // missing key keeps the default of true.
                Boolean.TryParse(ConfigurationManager.AppSettings["CreateCopyDependencies"], out createCopyDependencies);
            }

            // Having this in a separate tight box. It fos now allo when creating copys.
            if (!createCopyDependencies)
            {
                return;
            }

            foreach (aquaBaseObject original in _original)
            {
                // _copies must contain every original id; otherwise a KeyNotFoundException is
                // thrown.
                aquaBaseObject copy = _copies[original.Id];
                // The copy is ItemA and the original is ItemB. Passing false means no operation
                // numbers are bumped and there is no self-link check.
                SaveDependency(new Dependency()
                {
                    ItemB = original,
                    ItemA = copy,
                    DependencyType = DependencyType.CopiedFrom
                }, false);
            }
        }

        /// <summary>
        /// Creates dependencies between two items.
        /// </summary>
        /// <param name="_original">List of the orgin items</param>
        /// <param name="_copies">Map between object ids and copies</param>
        public static void CreateDependenciesToNewerVersions(IList<aquaBaseObject> _original, IDictionary<int, aquaBaseObject> _copies)
        {
            bool createNewVersionDependencies = true;

            // In unit test the appSettings is null, not sure why
            if (ConfigurationManager.AppSettings["CreateNewVersionDependencies"] != null)
            {
                // Boolean.TryParse sets the flag to false when parsing fails, so any present value
                // other than a bool string disables newer-version links. Only a missing key keeps
                // true.
                Boolean.TryParse(ConfigurationManager.AppSettings["CreateNewVersionDependencies"], out createNewVersionDependencies);
            }

            // Having this in a separate tight box. It fos now allo when creating copys.
            if (!createNewVersionDependencies)
            {
                return;
            }

            foreach (aquaBaseObject original in _original)
            {
                // _copies must contain every original id; otherwise a KeyNotFoundException is
                // thrown.
                aquaBaseObject copy = _copies[original.Id];
                // The new version is ItemA and the original is ItemB, with no operation number
                // bump.
                SaveDependency(new Dependency()
                {
                    ItemB = original,
                    ItemA = copy,
                    DependencyType = DependencyType.NewerVersion
                }, false);
            }
        }

        /// <summary>
        /// Copys the dependencies between to mapps of items. The new items (copies) will depend on exactly the same as
        /// the refernce items.
        /// </summary>
        /// <param name="_copies">Mapping between id's of the copies items</param>
        public static void CopyDependencies(IList<aquaBaseObject> _original, IDictionary<int, aquaBaseObject> _copies)
        {
            // This converts the map to thin base objects. Only the map is used.
            RecreateDependencies((
                        from pair in _copies
                        select new KeyValuePair<int, aquaThinBaseObject>(pair.Key, pair.Value)
                    ).ToDictionary(pair => pair.Key, pair => pair.Value));
        }

        /// <summary>
        /// Recreates all dependencies for the given items. The old dependencies will still exist.
        /// </summary>
        /// <param name="_copies">Map between original and copy of an item</param>
        public static void RecreateDependencies(IDictionary<int, aquaThinBaseObject> _copies)
        {
            foreach (int id in _copies.Keys)
            {
                aquaThinBaseObject copy = _copies[id];
                List<int> dependencyIds = new List<int>();
                List<Dependency> deps = DependencyDataManager.GetFirstLevelDependencyInfoByObject(id, dependencyIds);
                DependencyType[] types = DependencyTypeUtils.GetCopyableDependencyTypes();
                foreach (Dependency dependency in deps)
                {
                    // Only outgoing links (the original is ItemA) of copyable types are
                    // considered. Each incoming link is handled from its other end.
                    if (types.Contains(dependency.DependencyType) && dependency.ItemA.Id == id)
                    {
                        int itemId = dependency.ItemB.Id;
                        // Links to items outside the map are not recreated. Example: with 1->2 and
                        // copies {1:101, 2:102}, 101->102 is saved, while 1->3 yields nothing.
                        if (_copies.ContainsKey(itemId))
                        {
                            SaveDependency(new Dependency()
                            {
                                ItemA = copy,
                                ItemB = _copies[itemId],
                                DependencyType = dependency.DependencyType
                            }, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GetDependencyHolders executes a connection to the gui and gets all Assoziations that are declared in the TestFactory Object.
        /// This is a string describtion of Dependencies that can be selected to have a dependency between two objects.
        /// That means you than need to declare dependencies between for example a TestCase and a Requirement.
        /// </summary>
        /// <param name="_objectId">The id of the Object that has the Dependencies.</param>
        /// <returns>A list of Dependencies that represent an Array of date that is useful to fill for example a selection box.</returns>
        internal static IList<DependencyHolder> GetDependencyHolders(int _objectId)
        {
            ISession currSession = NHibernateHelper.GetCurrentSession();

            Dependency dependency = null;
            aquaThinBaseObject otherItem = null;
            DependencyHolder holder = null;

            // Create projection to select either itea or itemb
            IProjection conditionalProjection =
                Projections.Conditional(
                    Restrictions.Eq(Projections.Property<Dependency>(t => t.ItemA.Id), _objectId),
                        Projections.Constant(true),
                        Projections.Constant(false)
                    );

            return currSession.QueryOver<Dependency>(() => dependency)
                .JoinEntityAlias(() => otherItem,
                        () => otherItem.Id == dependency.ItemA.Id || otherItem.Id == dependency.ItemB.Id)
                .Where(() => dependency.ItemA.Id == _objectId && dependency.ItemB.Id == otherItem.Id ||
                        dependency.ItemA.Id == otherItem.Id && dependency.ItemB.Id == _objectId)
                .And(() => !otherItem.InRecycleBin)

                // Make sure to lock SelectList-call to correct "QueryOverProjectionBuilder<DependencyHolder>" and not IQueryOver<Dependency>
                .SelectList(builder => builder
                        .Select(() => dependency.DependencyType).WithAlias(() => holder.DependencyType)
                        .Select(conditionalProjection).WithAlias(() => holder.IsItemA)
                        .Select(() => otherItem.Id).WithAlias(() => holder.ObjectId)
                        .Select(() => otherItem.Name).WithAlias(() => holder.Name)
                        .Select(() => otherItem.ObjectType).WithAlias(() => holder.ObjectType)
                        .Select(() => otherItem.ProjectId).WithAlias(() => holder.ProjectId)
                        .Select(() => otherItem.ProjectFolderId).WithAlias(() => holder.FolderId)
                    )
                .TransformUsing(Transformers.AliasToBean<DependencyHolder>()).List<DependencyHolder>();
        }

        /// <summary>
        /// The interface members forward to the static methods.
        /// </summary>
        void IServerDependencyManager.CreateDependenciesToCopies(IList<aquaBaseObject> original, IDictionary<int, aquaBaseObject> copies)
        {
            CreateDependenciesToCopies(original, copies);
        }

        void IServerDependencyManager.CopyDependencies(IList<aquaBaseObject> original, IDictionary<int, aquaBaseObject> copies)
        {
            CopyDependencies(original, copies);
        }

        void IServerDependencyManager.BatchUpdateDependenciesTestCaseToNested(TestCase tc, IList<int> currentNestedTestCaseIds)
        {
            BatchUpdateDependenciesTestCaseToNested(tc, currentNestedTestCaseIds);
        }

        void IServerDependencyManager.BatchUpdateDependenciesTestCaseToRefrencedTestData(TestCase tc)
        {
            BatchUpdateDependenciesTestCaseToRefrencedTestData(tc);
        }

        /// <summary>
        /// Result of saving a dependency: the saved dependency and, if one existed before, its previous state.
        /// </summary>
        public class DependencySaveResult
        {
            /// <summary>
            /// OldDependency stays null when no link existed between the two items.
            /// </summary>
            public Dependency NewDependency { get; set; }

            public Dependency OldDependency { get; set; }
        }
    }
}
