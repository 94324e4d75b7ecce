using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using aqua.Dto;
using aqua.Utils.Touples;

namespace aqua.Agent
{
    /// <summary>
    /// The execution history of a test case (or test job) as stored with it: the latest executions, newest first,
    /// separated by ';', each "status|execution time (ISO 8601)|test scenario id" with the status as its number.
    /// </summary>
    public static class TestCaseExecutionHistoryHelper
    {
        public const char ENTRY_SEPARATOR = ';';
        public const char FIELD_SEPARATOR = '|';

        /// <summary>
        /// The history text of at most <paramref name="_maxEntries"/> executions (status, execution date, test scenario
        /// id), which are expected newest first.
        /// </summary>
        public static string CalculateTestCaseExecutionHistory(IList<Triple<TestJobExecutionStatus, DateTime, int>> _executions, int _maxEntries)
        {
            if (_executions == null || _maxEntries <= 0)
                return "";
            return string.Join(ENTRY_SEPARATOR.ToString(), _executions.Take(_maxEntries).Select(e =>
                ((int)e.FieldK).ToString(CultureInfo.InvariantCulture) + FIELD_SEPARATOR +
                e.FieldL.ToString("s", CultureInfo.InvariantCulture) + FIELD_SEPARATOR +
                e.FieldM.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
