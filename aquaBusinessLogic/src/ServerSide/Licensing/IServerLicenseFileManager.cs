/*
 * Manages license files: initializing, reading licenses, applying one from a stream, giving
 * per-account file info, and resetting.
 */
using System.IO;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;

namespace aqua.BusinessLogic.ServerSide.Licensing
{
	internal interface IServerLicenseFileManager
	{
		void Initialize();
		CustomerLicenseFilesInfo GetLicenseFilesInfo(string customerAccount);

		void ReadLicenses();

		void ApplyStreamLicense(Stream stream);
		void Reset();
	}
}
