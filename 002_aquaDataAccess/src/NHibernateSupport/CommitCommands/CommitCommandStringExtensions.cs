using aqua.Utils;

namespace aqua.DataAccess.NHibernateSupport.CommitCommands
{
    /// <summary>
    /// Extension form of the text helpers the commit commands use when they log the stack trace
    /// of their creation.
    /// </summary>
    internal static class CommitCommandStringExtensions
    {
        /// <summary>Puts the prefix in front of every line of the text (StringUtils.PrependLines).</summary>
        public static string PrependLines(this string _text, string _prefix)
        {
            return StringUtils.PrependLines(_text, _prefix);
        }
    }
}
