using System.Collections.Generic;
using aqua.Utils;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// Variables in rich texts: "$Name" and "${Name}" in RTF (also in hyperlink targets), only "${Name}" in HTML,
    /// where the inserted value is HTML-encoded.
    /// </summary>
    public class VariableReplacementHelperTest
    {
        private static readonly IDictionary<string, string> Values = new Dictionary<string, string>
        {
            { "Ab", "X" },
            { "Abc", "Y<>" },
            { "Id", "42" }
        };

        [Fact]
        public void RtfVariablesAreReplacedInTextAndLinks()
        {
            // braces are escaped in RTF: "${Id}" is written "$\{Id\}"
            string rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Value $Ab and $Abc and $\{Id\}\par " +
                         @"{\field{\*\fldinst HYPERLINK ""http://host/item/$\{Id\}""}{\fldrslt link}}\par}";

            string result = VariableReplacementHelper.ReplaceInText(Values, rtf);

            Assert.Equal("Value X and Y<> and 42\r\nlink", RtfHelper.RtfDecode(result));
            Assert.Contains("http://host/item/42", result);
        }

        [Fact]
        public void HtmlOnlyReplacesBracedVariablesEncoded()
        {
            string result = VariableReplacementHelper.ReplaceInText(Values, "<p>$Ab ${Abc}</p>");

            Assert.Equal("<p>$Ab Y&lt;&gt;</p>", result);
        }
    }
}
