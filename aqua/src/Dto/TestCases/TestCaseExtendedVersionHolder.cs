using System;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// A test case the client has, with the version of its copy.
    /// </summary>
    [Serializable]
    public class TestCaseExtendedVersionHolder
    {
        public virtual int Id { get; set; }

        /// <summary>
        /// Version of the client's copy; null if it has none.
        /// </summary>
        public virtual ExtendedVersion Version { get; set; }
    }
}
