/*
 * Declares test scenario and test job execution access. It covers a partially filled scenario read
 * against the client's version, execution lookups by id or Guid, a modification hook,
 * finalized-info queries over many execution ids, and saving test job custom fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using aqua.Dto;
using aqua.Dto.ProcessEngine;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.DataAccess.Util;
using aqua.DI;
using aqua.Utils;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;

namespace aqua.DataAccess
{
    /// <summary>
    /// Test scenario and execution data, implemented by TestScenarioDataManager.
    /// </summary>
    public interface ITestScenarioDataManager
    {
        /// <summary>
        /// Takes the client's ExtendedVersion and the user id, and hands back a
        /// TestScenarioDeprecationInfo through the out parameter, much as NeedsBaseObjectReload
        /// does with a bool.
        /// </summary>
        TestScenario GetTestScenarioByIdSpeedOptimizedPartiallyFilled(int _testScenarioId, ExtendedVersion _clientElementVersion, out TestScenarioDeprecationInfo _clientElementDeprecationInfo, int _userId);
        /// <summary>
        /// Three flags: eager fetch, the lazy collections of process elements, and a database lock.
        /// </summary>
        TestJobExecution GetTestJobExecutionById(int _testJobExecutionId, bool _fetchEagerly, bool _fetchProcessElementsLazyCollections, bool _acquireDbLock);
        TestScenarioExecution GetTestScenarioExecutionByGuid(Guid _guid);
        void TestJobExecutionModified(TestJobExecution _tje);
        IList<TestJobExecutionFinalizedInfo> GetTestJobExecutionFinalizedInfoByTestJobExecutionIds(IList<int> _tjeIds);
        /// <summary>
        /// Takes a whole TestScenario. ITestJobExecutionCustomFieldDataManager is the interface in
        /// this document whose SaveCustomFields takes a single TestJob.
        /// </summary>
        void SaveTestJobCustomFields(TestScenario testScenario);
    }
}
