using System;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// A test case and a script it uses.
    /// </summary>
    [Serializable]
    public class ScriptAndTestCaseIdHolder
    {
        public ScriptAndTestCaseIdHolder()
        {
        }

        public ScriptAndTestCaseIdHolder(int _testCaseId, int _scriptId)
        {
            TestCaseId = _testCaseId;
            ScriptId = _scriptId;
        }

        public virtual int TestCaseId { get; set; }

        public virtual int ScriptId { get; set; }
    }
}
