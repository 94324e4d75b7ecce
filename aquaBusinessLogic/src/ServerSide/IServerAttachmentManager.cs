/*
 * Contract for attachment and hosted-file work: cleaning up and saving hosted files, copying
 * attachment files and a project's document repository items, issuing upload and download URLs,
 * collecting RTF images into a caller-supplied screenshot list, and linking or saving those
 * images.
 */
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Interfaces;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerAttachmentManager
	{
		/// <summary>
		/// The constraint admits only reference types that are both attachable and carry an id.
		/// </summary>
		void CleanupHostedFiles<TAttachable>(TAttachable attachable)
			where TAttachable : class, IAttachable, IObjectWithId;

		void CopyAttachmentFiles(aquaBaseObject original, aquaBaseObject copy);
		void CopyDocumentRepositoryItemsFromProject(int targetProjectId, int sourceProjectId);
		HostedFileUploadUrlInfo CreateFileUploadUrl(string fileName, long fileSize, int creatorUserId);
		string GetHostedFileDownloadUrl(int hostedFileId, bool download);
		void GetImagesFromBaseObjectsRtfForLink(aquaBaseObject baseObject, IList<ScreenShotInfo> screenShotInfos);
		void GetImagesFromRtfForLink(string rtf, IList<ScreenShotInfo> screenShotInfos);
		void LinkImagesFromBaseObject(aquaBaseObject baseObject);
		void SaveHostedFiles(IAttachable attachable);
		void SaveScreenShotAttachments(IList<ScreenShotInfo> screenShotInfos);
	}
}
