/*
 * Pairs one test data's columns with the id of the test case whose list holds it. The constructor
 * takes every column flat and passes all but the test case id on to a new TestDataInfo.
 */
using System;
using aqua.Dto.TestData;

namespace aqua.Dto.TestDataMapping
{
    /// <summary>
    /// A test data's columns together with the test case whose list holds it.
    /// </summary>
    [Serializable]
    public class TestDataInfoWithTestCaseId
    {
        public TestDataInfoWithTestCaseId(int _testCaseId, int _id, int _version, DateTime _dateCreated, User _creator, DateTime? _lastModified, User _lastModifiedBy, TestDataType _type, int? _ownerItemId, bool _deleted, string _dataChecksum, string _valueSetsJSON, string _variablesJSON)
        {
            TestCaseId = _testCaseId;
            // TestDataInfo's constructor takes its arguments by position with value sets JSON
            // before variables JSON, so swapping those two would silently store each in the
            // other's place.
            TestDataInfo = new TestDataInfo(_id, _version, _dateCreated, _creator, _lastModified, _lastModifiedBy, _type, _ownerItemId, _deleted, _dataChecksum, _valueSetsJSON, _variablesJSON);
        }

        public virtual int TestCaseId { get; set; }

        public virtual TestDataInfo TestDataInfo { get; set; }
    }
}
