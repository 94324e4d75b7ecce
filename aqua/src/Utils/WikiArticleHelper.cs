/*
 * Returns a fixed help URL: the German one when the current UI language code is "de", otherwise
 * the English one.
 */
using System.Globalization;

namespace aqua.Utils
{
    public class WikiArticleHelper
    {
        public static string PrepareWikiUrl(string _page) => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de"
            ? "https://helpdesk.example/portal/de/kb/product-wiki-de/rich-client"
            : "https://helpdesk.example/portal/en/kb/product-wiki-en/rich-client";
    }
}
