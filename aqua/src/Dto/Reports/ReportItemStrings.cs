using System.Globalization;
using System.Linq;
using System.Resources;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// Strongly typed access to the strings of ReportItemStrings.resx. The embedded resource is
    /// looked up by its file name, so it is found whether the build names it after this class
    /// or after the folder path.
    /// </summary>
    internal class ReportItemStrings
    {
        private static ResourceManager resourceMan;

        internal ReportItemStrings()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    var assembly = typeof(ReportItemStrings).Assembly;
                    string resourceName = assembly.GetManifestResourceNames()
                        .FirstOrDefault(n => n.EndsWith(".ReportItemStrings.resources"));
                    string baseName = resourceName != null
                        ? resourceName.Substring(0, resourceName.Length - ".resources".Length)
                        : typeof(ReportItemStrings).FullName;
                    resourceMan = new ResourceManager(baseName, assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>Suffix of the name of a natural-sort variant of a report property.</summary>
        internal static string NaturalSorting
        {
            get { return ResourceManager.GetString("NaturalSorting", Culture); }
        }
    }
}
