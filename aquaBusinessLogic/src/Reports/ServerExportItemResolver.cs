using System.Collections.Generic;
using System.Linq;

namespace aqua.BusinessLogic.Reports
{
    /// <summary>
    /// Resolver for the Excel export: multi-value fields are written as the names of their values,
    /// comma-separated (quoted where a name holds a comma or quote), so that the import can read
    /// them back with <see cref="CsvHelper.ParseFromCsv"/>.
    /// </summary>
    public class ServerExportItemResolver : ServerReportItemResolver
    {
        public ServerExportItemResolver(int _projectId, string _cultureName)
            : base(_projectId, _cultureName)
        {
        }

        #region IReportItemResolver implementation

        public override string FormatMultiValues(IList<int> _params)
        {
            if (_params == null || _params.Count == 0)
            {
                return string.Empty;
            }
            return string.Join(",", _params.Select(id => Quote(GetValueName(id))));
        }

        #endregion

        private static string Quote(string _value)
        {
            if (_value == null)
            {
                return string.Empty;
            }
            if (_value.IndexOf(',') >= 0 || _value.IndexOf('"') >= 0)
            {
                return "\"" + _value.Replace("\"", "\"\"") + "\"";
            }
            return _value;
        }
    }
}
