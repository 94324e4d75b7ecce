using System;

namespace aqua.Dto.TestData
{
    /// <summary>
    /// Kind of test data: variables and value sets kept with a test case (internal), a copy made
    /// for one test case (specific), or a spreadsheet.
    /// </summary>
    [Serializable]
    public enum TestDataType
    {
        INTERNAL = 0,
        SPECIFIC = 1,
        Spreadsheet = 2,
    }
}
