using aqua.Dto;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// Formatted ids are the type prefix followed by the id padded with zeros to six digits.
    /// </summary>
    public class aquaThinBaseObjectTest
    {
        [Fact]
        public void FormatIdPadsTheIdAfterThePrefix()
        {
            Assert.Equal("TC000042", aquaThinBaseObject.FormatId(42, ObjectType.TestCase));
            Assert.Equal("RQ1234567", aquaThinBaseObject.FormatId(1234567, ObjectType.Requirement));
            Assert.Equal(6, aquaThinBaseObject.GetLengthOfFormattedId());
        }
    }
}
