using System.Collections.Generic;
using System.Linq;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using Newtonsoft.Json;

namespace aqua.DataAccess
{
    /// <summary>
    /// The custom field values of an owner are kept in its CustomFields dictionary and stored as
    /// JSON in its CustomFieldsJSON column. SaveCustomFields writes the dictionary to the column;
    /// it runs before the owner is saved, so new owners (without id yet) are covered too.
    /// Entries without a name are dropped; no values give null.
    /// </summary>
    public class TestJobExecutionCustomFieldDataManager : ITestJobExecutionCustomFieldDataManager
    {
        public void SaveCustomFields(TestJob _testJob)
        {
            if (_testJob == null)
            {
                return;
            }
            _testJob.CustomFieldsJSON = Serialize(_testJob.CustomFields);
        }

        public void SaveCustomFields(TestJobExecution _testJobExecution)
        {
            if (_testJobExecution == null)
            {
                return;
            }
            _testJobExecution.CustomFieldsJSON = Serialize(_testJobExecution.CustomFields);
        }

        public void SaveCustomFields(TestCaseExecutionDefaults _executionDefaults)
        {
            if (_executionDefaults == null)
            {
                return;
            }
            _executionDefaults.CustomFieldsJSON = Serialize(_executionDefaults.CustomFields);
        }

        internal static string Serialize(IDictionary<string, string> _customFields)
        {
            if (_customFields == null)
            {
                return null;
            }
            var values = _customFields.Where(kv => !string.IsNullOrWhiteSpace(kv.Key))
                .OrderBy(kv => kv.Key)
                .ToDictionary(kv => kv.Key, kv => kv.Value);
            return values.Count == 0 ? null : JsonConvert.SerializeObject(values);
        }
    }
}
