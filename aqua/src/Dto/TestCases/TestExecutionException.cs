/*
 * Reports a failed save or start of executions as an exception that carries a reason and the ids
 * of the executions involved, and keeps both through runtime serialization. Of the public
 * constructors, only the four-argument one sets them; the others leave Type at its zero value,
 * ExecutingFinalizedTests, and the id list null. The protected constructor reads back exactly the
 * two keys that GetObjectData writes, so the names must match in both places.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// An execution cannot be saved or started (e.g. it is finalized).
    /// </summary>
    [Serializable]
    public class TestExecutionException : Exception
    {

        /// <summary>
        /// Why the execution failed.
        /// </summary>
        public TestExecutionExceptionType Type { get; private set; }

        /// <summary>
        /// Ids of the executions the request concerned.
        /// </summary>
        public List<int> TestJobExecutionIds { get; private set; }

        public TestExecutionException()
        {
        }

        public TestExecutionException(string _message)
            : base(_message)
        {
        }

        public TestExecutionException(string _message, Exception _innerException)
            : base(_message, _innerException)
        {
        }

        public TestExecutionException(TestExecutionExceptionType _type, List<int> _testJobExecutionIds, string _message)
            : base(_message)
        {
            Type = _type;
            TestJobExecutionIds = _testJobExecutionIds;
        }

        protected TestExecutionException(SerializationInfo _info, StreamingContext _context)
            : base(_info, _context)
        {
            Type = (TestExecutionExceptionType)_info.GetInt32("Type");
            TestJobExecutionIds = (List<int>)_info.GetValue("TestJobExecutionIds", typeof(List<int>));
        }

        public override void GetObjectData(SerializationInfo _info, StreamingContext _context)
        {
            base.GetObjectData(_info, _context);
            // Stored as an int so that the GetInt32 read and cast in the serialization constructor
            // restore the same enum value.
            _info.AddValue("Type", (int)Type);
            _info.AddValue("TestJobExecutionIds", TestJobExecutionIds, typeof(List<int>));
        }
    }
}
