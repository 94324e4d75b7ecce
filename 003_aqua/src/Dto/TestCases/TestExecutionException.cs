using System;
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
        /// True if the request concerned several executions.
        /// </summary>
        public bool ManyExecutions { get; private set; }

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

        public TestExecutionException(TestExecutionExceptionType _type, bool _manyExecutions, string _message)
            : base(_message)
        {
            Type = _type;
            ManyExecutions = _manyExecutions;
        }

        protected TestExecutionException(SerializationInfo _info, StreamingContext _context)
            : base(_info, _context)
        {
            Type = (TestExecutionExceptionType)_info.GetInt32("Type");
            ManyExecutions = _info.GetBoolean("ManyExecutions");
        }

        public override void GetObjectData(SerializationInfo _info, StreamingContext _context)
        {
            base.GetObjectData(_info, _context);
            _info.AddValue("Type", (int)Type);
            _info.AddValue("ManyExecutions", ManyExecutions);
        }
    }
}
