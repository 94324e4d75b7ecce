using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Import;
using System.Globalization;
using aqua.Fields;
using System.Collections.Generic;
using aqua.DI;
using System.IO.Compression;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide
{
	public class ImportWorkspace
	{
		private Dictionary<ObjectType, HashSet<string>> visibleFieldsCache = new Dictionary<ObjectType, HashSet<string>>();
		private Dictionary<ObjectType, Dictionary<string, string>> customPropertyToNameMappingsCache = new Dictionary<ObjectType, Dictionary<string, string>>();

		public ImportWorkspace(ImportSettings _settings, IUserRightsInProject _operationRights, CultureInfo cultureInfo)
		{
			ImportReturnObject = new ImportReturnObject();
			ImportReturnObject.ErrorReport.CultureInfo = cultureInfo;
			OperationRights = _operationRights;
			ImportSettings = _settings;

			var projectCache = ServiceLocator.ServiceProvider.GetRequiredService<IProjectCache>();
			ProjectTemplate = projectCache.GetProjectTemplateByProjectFolder(_settings.ProjectId, _settings.ProjectFolderId);

			var userDataManager = ServiceLocator.ServiceProvider.GetRequiredService<IUserDataManager>();
			User = userDataManager.GetUserInfo(_operationRights.UserId, false);
		}

		internal ImportSettings ImportSettings
		{
			get;
			set;
		}

		internal IUserRightsInProject OperationRights
		{
			get;
			set;
		}

		internal ImportReturnObject ImportReturnObject
		{
			get;
			set;
		}

		public IList<User> UserList
		{
			get;
			set;
		}

		public Dictionary<string, List<ZipArchiveEntry>> ArchivesByFormattedId
		{
			get;
			set;
		}

		private static char[] _ZipSeperators = { '/', '\\' };

		public ProjectTemplate ProjectTemplate { get; private set; }
		public User User { get; private set; }

		/// <summary>
		/// Visible fields are computed once per object type from this workspace's template, and
		/// later calls reuse the cached set.
		/// </summary>
		public HashSet<string> GetVisibleFields(ObjectType objectType)
		{
			HashSet<string> visibleFields;
			if (!visibleFieldsCache.TryGetValue(objectType, out visibleFields))
			{
				var referenceFieldSet = new ReferenceFieldSet(ProjectTemplate);
				visibleFields = Util.ProjectTemplateHelper.GetVisibleFields(ProjectTemplate.GetBaseObjectTemplateByType(objectType), referenceFieldSet, objectType);
				visibleFieldsCache.Add(objectType, visibleFields);
			}

			return visibleFields;
		}

		/// <summary>
		/// Mappings are loaded once per object type for the import's project and reused afterwards.
		/// </summary>
		public Dictionary<string, string> GetCustomPropertyToNameMapping(ObjectType objectType)
		{
			Dictionary<string, string> customPropertyMappings;
			if (!customPropertyToNameMappingsCache.TryGetValue(objectType, out customPropertyMappings))
			{
				customPropertyMappings = ProjectDataManager.GetCustomPropertyToNameMapping(ImportSettings.ProjectId, objectType);

				customPropertyToNameMappingsCache.Add(objectType, customPropertyMappings);
			}
			return customPropertyMappings;
		}

		/// <summary>
		/// Rebuilds the map on every call. Entries are grouped by the path segment that starts at
		/// index 6 and ends at the next separator. For example, "xxxxxxABC-12/file.txt" gives the
		/// key "ABC-12".
		/// </summary>
		public void PopulateArchive(List<ZipArchiveEntry> _ArchiveEntries)
		{
			//The structure of the files inside of the archive is as follow
			//DragnDropObjects/ObjectId - AuthorId/ZipEntries

			//ParseZip inserts DragnDropObjects// at the beginning of the FullName
			ArchivesByFormattedId = new Dictionary<string, List<ZipArchiveEntry>>();

			foreach (var archive in _ArchiveEntries)
			{
				//Folders inside of the .Zip do not contain data that needs to be imported, therefore we can just
				//skip any entries that don't have a filename (It's a folder)
				if (string.IsNullOrEmpty(archive.FullName))
					continue;

				//Filtering out directories that are the copy of the original .zip upload dir
				if (archive.Length == 0 && _ZipSeperators.Contains(archive.FullName.Last()))
					continue;

				//Find the start of our ID (ID = Attribute + "-" + UserId)
				int indexOfSeperator = archive.FullName.IndexOfAny(_ZipSeperators, 6);

				// The search starts at index 6, so only -1 is possible here, meaning there is no
				// separator after the id.
				if (indexOfSeperator <= 0)
					continue;

				//Split the full name into two parts, the UserArchiveID and the ArchiveFileName (includes "/")
				string UserArchiveId = archive.FullName.Substring(6, indexOfSeperator - 6);

				List<ZipArchiveEntry> archiveEntries;
				// The first entry for an id creates its list, and entries keep their order from
				// the archive.
				if (!ArchivesByFormattedId.TryGetValue(UserArchiveId, out archiveEntries))
				{
					archiveEntries = new List<ZipArchiveEntry>();
					ArchivesByFormattedId.Add(UserArchiveId, archiveEntries);
				}

				ZipArchiveEntry ae = archive;
				archiveEntries.Add(ae);
			}
		}
	}
}
