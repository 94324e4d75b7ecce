using System.Collections.Generic;
using System.Linq;

namespace aqua.DataAccess.DataFetch
{
    /// <summary>
    /// Aggregation for information used to fetch data for a complete folder structure.
    /// </summary>
    public class DataFetchProjectInfo
    {
        private int _ProjectId;
        private IList<int> _FoldersToExclude;
        private IList<int> _FoldersToInclude;


        //Property informing about or advising the data search, the folders that must be excluded from the search.
        public IList<int> FoldersToExclude
        {
            get { return _FoldersToExclude; }
            set { _FoldersToExclude = value; }
        }
        //Property informing about or advising the data search, the folders that exclusively may be includes in the search.
        public IList<int> FoldersToInclude
        {
            get { return _FoldersToInclude; }
            set { _FoldersToInclude = value; }
        }

        public int ProjectId
        {
            get { return _ProjectId; }
            set { _ProjectId = value; }
        }
    }
}
