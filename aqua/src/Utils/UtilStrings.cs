using System.Resources;

namespace aqua.Utils
{
    /// <summary>
    /// The texts of UtilStrings.resx (history and notification texts, export/import column titles, e-mail templates).
    /// </summary>
    public class UtilStrings
    {
        private static ResourceManager _ResourceManager;

        /// <summary>
        /// The resource manager of the texts; look texts up with GetString(name, culture).
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (_ResourceManager == null)
                    _ResourceManager = new ResourceManager("aqua.Utils.UtilStrings", typeof(UtilStrings).Assembly);
                return _ResourceManager;
            }
        }
    }
}
