/*
 * Declares test case reads and writes: loading a test case or lighter stubs, saving history, and
 * checking steps. It also covers test data sets and the test cases that reference them, last
 * execution fields, and test data updates after a save.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using aqua.Dto;
using aqua.Dto.Label;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;
using aqua.Utils;
using aqua.Dto.TestDataMapping;
using aqua.Utils.Touples;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using Newtonsoft.Json;
using log4net;
using aqua.Agent;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.DataAccess.Util;
using aqua.DI;
using Array = System.Array;

namespace aqua.DataAccess
{
    /// <summary>
    /// Test case data, implemented by TestCaseDataManager.
    /// </summary>
    public interface ITestCaseDataManager
    {
        /// <summary>
        /// Two overloads: a bool _complete here, a TestCaseInitializationInfo in the next one.
        /// </summary>
        TestCase GetTestCaseById(int _id, bool _complete);
        TestCase GetTestCaseById(int _id, TestCaseInitializationInfo _initializaiton);
        void UpdateLastExecutionFields(TestJobExecution _exec);
        void SaveTestCaseHistory(TestCase oldTestCase);
        /// <summary>
        /// Takes an int array and returns a dictionary with a bool per test case id.
        /// </summary>
        IDictionary<int, bool> TestCasesHaveSteps(int[] testCaseIds);
        IList<TestCaseStub> GetTestCaseStubs(IList<int> _testCaseIds);
        /// <summary>
        /// Same signature as GetTestCaseStubs.
        /// </summary>
        IList<TestCaseStub> GetTestCaseStubsOptimized(IList<int> _testCaseIds);
        TestDataSet GetTestDataSetInfo(int _testCaseId);
        /// <summary>
        /// The result type IDictionary&lt;int, TestDataSet&gt; is exactly what
        /// TestCaseVariablesUtils.GetLocalValueSetsFromDataSetsInfo takes. That method turns it
        /// into each test case's own value sets, with an empty list for test cases without local
        /// test data.
        /// </summary>
        IDictionary<int, TestDataSet> GetTestDataSetsInfos(IList<int> _testCasesIds);
        IList<int> GetTestCaseReferencingTestDataByTestCaseId(int testCaseId);
        /// <summary>
        /// copiedFromTestCaseId is nullable, so a caller can pass no source id. orphanedTestDataIds
        /// is a list of test data ids.
        /// </summary>
        void UpdateTestCaseTestDataAfterSaveIfNecessary(TestCase testCase, int? copiedFromTestCaseId, IList<int> orphanedTestDataIds);
        void UpdateLastExecutionOfTestScenario(int testScenarioId);
    }
}
