using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.TestData;
using aqua.Exceptions;
using Newtonsoft.Json;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands
{
    /// <summary>
    /// Test data of test cases: the value sets and variables of a test data are stored as JSON
    /// arrays (ValueSetsJSON: [{Name, Guid}], VariablesJSON: [{Name}]).
    /// </summary>
    public static class TestCaseVariablesUtils
    {
        /// <summary>
        /// The value sets of the test data each test case owns itself (its local test data), by
        /// test case id; an empty list for test cases without local test data.
        /// </summary>
        public static IDictionary<int, IList<TestDataValueSet>> GetLocalValueSetsFromDataSetsInfo(IDictionary<int, TestDataSet> _dataSets)
        {
            var result = new Dictionary<int, IList<TestDataValueSet>>();
            foreach (KeyValuePair<int, TestDataSet> entry in _dataSets)
            {
                var valueSets = new List<TestDataValueSet>();
                if (entry.Value != null && entry.Value.TestDataList != null)
                {
                    foreach (TestDataInfo info in entry.Value.TestDataList.Where(td => td.IsTestCaseLocalOwnedBy(entry.Key)))
                    {
                        valueSets.AddRange(ReadValueSets(info.ValueSetsJSON));
                    }
                }
                result[entry.Key] = valueSets;
            }
            return result;
        }

        /// <summary>
        /// Checks internal test data before it is saved: its value sets and variables must be
        /// readable, every value set needs a name and an id, and names and ids must not repeat.
        /// Throws ArgumentConsistencyException otherwise.
        /// </summary>
        public static void ValidateTestData(TestData _testData)
        {
            IList<TestDataValueSet> valueSets;
            IList<Dictionary<string, object>> variables;
            try
            {
                valueSets = ReadValueSets(_testData.ValueSetsJSON);
                variables = string.IsNullOrWhiteSpace(_testData.VariablesJSON)
                    ? new List<Dictionary<string, object>>()
                    : JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(_testData.VariablesJSON) ?? new List<Dictionary<string, object>>();
            }
            catch (JsonException ex)
            {
                throw new ArgumentConsistencyException("The value sets or variables of the test data cannot be read: " + ex.Message, nameof(_testData));
            }

            var valueSetNames = valueSets.Select(vs => Convert.ToString(vs.Name)).ToList();
            if (valueSetNames.Any(string.IsNullOrWhiteSpace))
            {
                throw new ArgumentConsistencyException("Every value set of the test data needs a name.", nameof(_testData));
            }
            if (valueSetNames.Distinct(StringComparer.OrdinalIgnoreCase).Count() != valueSetNames.Count)
            {
                throw new ArgumentConsistencyException("The value set names of the test data are not unique.", nameof(_testData));
            }
            var valueSetIds = valueSets.Select(vs => Convert.ToString(vs.Guid)).ToList();
            if (valueSetIds.Any(string.IsNullOrWhiteSpace) || valueSetIds.Distinct().Count() != valueSetIds.Count)
            {
                throw new ArgumentConsistencyException("Every value set of the test data needs its own id.", nameof(_testData));
            }

            var variableNames = variables.Select(v => v.TryGetValue("Name", out object name) ? Convert.ToString(name) : null).ToList();
            if (variableNames.Any(string.IsNullOrWhiteSpace))
            {
                throw new ArgumentConsistencyException("Every variable of the test data needs a name.", nameof(_testData));
            }
            if (variableNames.Distinct(StringComparer.OrdinalIgnoreCase).Count() != variableNames.Count)
            {
                throw new ArgumentConsistencyException("The variable names of the test data are not unique.", nameof(_testData));
            }
        }

        private static IList<TestDataValueSet> ReadValueSets(string _json)
        {
            if (string.IsNullOrWhiteSpace(_json))
            {
                return new List<TestDataValueSet>();
            }
            return JsonConvert.DeserializeObject<List<TestDataValueSet>>(_json) ?? new List<TestDataValueSet>();
        }
    }
}
