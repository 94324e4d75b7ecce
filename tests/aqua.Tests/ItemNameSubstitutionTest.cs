/*
 * Checks that ItemNameSubstitution replaces bracketed placeholders using a list of dictionaries,
 * with a later dictionary's value winning for a shared key, and leaves alone any placeholder that
 * no dictionary defines.
 */
using System.Collections.Generic;
using aqua.Dto.Customization;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// Item-name placeholders such as "[AQUA]" are replaced by the configured names; later dictionaries win.
    /// </summary>
    public class ItemNameSubstitutionTest
    {
        [Fact]
        public void KnownPlaceholdersAreReplacedUnknownOnesStay()
        {
            var first = new ItemNameDict();
            first.Dict["[AQUA]"] = "aqua";
            var second = new ItemNameDict();
            second.Dict["[PROTOCOL]"] = "aquaprotocol";
            second.Dict["[AQUA]"] = "Test Manager";

            // The list order first, second decides which of the two "[AQUA]" values ends up in the
            // text.
            var substitution = new ItemNameSubstitution(new List<ItemNameDict> { first, second });

            Assert.Equal("Open Test Manager via aquaprotocol:// [OTHER]",
                substitution.Substitute("Open [AQUA] via [PROTOCOL]:// [OTHER]"));
        }
    }
}
