using System.Collections.Generic;
using aqua.Utils.Extensions;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// The duplicate check that the server runs on lists of ids before it saves them.
    /// </summary>
    public class ListExtensionsTest
    {
        [Fact]
        public void GetDuplicatesReturnsEachDuplicatedValueOnce()
        {
            IList<int> ids = new List<int> { 1, 2, 2, 2, 3, 3 };

            Assert.True(ids.HasDuplicate());
            Assert.Equal(new List<int> { 2, 3 }, ids.GetDuplicates());
            Assert.False(new List<int> { 1, 2 }.HasDuplicate());
        }
    }
}
