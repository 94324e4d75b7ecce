using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace aqua.Dto.TestData
{
    /// <summary>
    /// The columns of a test data without its content: variables and value sets (as JSON), owner
    /// and change information.
    /// </summary>
    [Serializable]
    public class TestDataInfo
    {
        public TestDataInfo()
        {
        }

        /// <summary>
        /// For queries that select the columns of a test data (select new TestDataInfo(...)).
        /// </summary>
        public TestDataInfo(int _id, int _version, DateTime _dateCreated, User _creator, DateTime? _lastModified, User _lastModifiedBy, TestDataType _type, int? _ownerItemId, bool _deleted, string _dataChecksum, string _valueSetsJSON, string _variablesJSON)
        {
            Id = _id;
            Version = _version;
            DateCreated = _dateCreated;
            Creator = _creator;
            LastModified = _lastModified;
            LastModifiedBy = _lastModifiedBy;
            Type = _type;
            OwnerItemId = _ownerItemId;
            Deleted = _deleted;
            DataChecksum = _dataChecksum;
            ValueSetsJSON = _valueSetsJSON;
            VariablesJSON = _variablesJSON;
        }

        #region Properties

        public virtual int Id { get; set; }

        public virtual int Version { get; set; }

        public virtual TestDataType Type { get; set; }

        public virtual DateTime DateCreated { get; set; }

        public virtual User Creator { get; set; }

        public virtual DateTime? LastModified { get; set; }

        public virtual User LastModifiedBy { get; set; }

        /// <summary>
        /// The test case that owns the test data; null if it belongs to none.
        /// </summary>
        public virtual int? OwnerItemId { get; set; }

        public virtual bool Deleted { get; set; }

        /// <summary>
        /// Checksum of the content.
        /// </summary>
        public virtual string DataChecksum { get; set; }

        /// <summary>
        /// The value sets as JSON list of <see cref="TestDataValueSet"/>.
        /// </summary>
        public virtual string ValueSetsJSON { get; set; }

        /// <summary>
        /// The variables as JSON.
        /// </summary>
        public virtual string VariablesJSON { get; set; }

        #endregion

        /// <summary>
        /// The value sets read from <see cref="ValueSetsJSON"/>; empty if there are none.
        /// </summary>
        public virtual IList<TestDataValueSet> GetParsedValueSets()
        {
            if (string.IsNullOrWhiteSpace(ValueSetsJSON))
            {
                return new List<TestDataValueSet>();
            }
            return JsonConvert.DeserializeObject<List<TestDataValueSet>>(ValueSetsJSON) ?? new List<TestDataValueSet>();
        }

        /// <summary>
        /// The name of the value set with the guid; null if there is none.
        /// </summary>
        public virtual string FindValueSetNameByGuid(string _guid)
        {
            TestDataValueSet valueSet = GetParsedValueSets().FirstOrDefault(vs => string.Equals(vs.Guid, _guid, StringComparison.OrdinalIgnoreCase));
            return valueSet != null ? valueSet.Name : null;
        }

        /// <summary>
        /// True for test data kept with the test case itself (internal and owned by it).
        /// </summary>
        public virtual bool IsTestCaseLocalOwnedBy(int _testCaseId)
        {
            return Type == TestDataType.INTERNAL && OwnerItemId == _testCaseId;
        }
    }
}
