/*
 * Holds the state of one import or export run: its options, a sheet workspace per object type,
 * collected item ids, a dependency mapping, and screenshot information merged by id.
 */
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Export;
using aqua.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide.Objects.ImportExport
{
    public class ImportExportWorkspace
    {
        public Dictionary<ObjectType, ImportExportWorkSheetWorkSpace> WorkSheetWorkSpaces { get; set; } = new Dictionary<ObjectType, ImportExportWorkSheetWorkSpace>();

        public List<int> ItemIds { get; } = new List<int>();

        /// <summary>
        /// Exposed list is rebuilt from the id-keyed dictionary on each add, so a reference taken
        /// earlier from ScreenShotInfos does not see later additions.
        /// </summary>
        private IList<ScreenShotInfo> _screenShotInfos = new List<ScreenShotInfo>();
        private readonly IDictionary<int, ScreenShotInfo> _screenShotInfosById = new Dictionary<int, ScreenShotInfo>();

        public ImportExportWorkspace(ImportExportOptions options)
        {
            Options = options;
        }

        public ImportExportOptions Options { get; set; }

        public int ProjectId => Options.ProjectId;
        public int FolderId => Options.FolderId;
        public bool Recursive => Options.Recursive;
        public string CultureName => Options.CultureName;

        public IList<ScreenShotInfo> ScreenShotInfos => _screenShotInfos;

        public IDictionary<int, IList<aquaThinBaseObject>> DependencyMapping { get; set; }

        /// <summary>
        /// Merges by Id, with later entries replacing earlier ones. Adding ids 1 and 2, then 2 and
        /// 3, leaves three entries, with id 2 taken from the second call.
        /// </summary>
        public void AddScreenShotInfos(IList<ScreenShotInfo> screenShotInfos)
        {
            foreach (var screenShotInfo in screenShotInfos)
            {
                _screenShotInfosById[screenShotInfo.Id] = screenShotInfo;
            }
            _screenShotInfos = _screenShotInfosById.Values.ToList();
        }
    }
}
