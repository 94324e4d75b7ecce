/*
 * Stores each file in its own subdirectory of the file repository directory, named by a random id
 * that PutToRepository returns. GetFromRepository takes that id back and returns the file's name
 * and bytes.
 */
using aqua.DI;
using aqua.Exceptions;
using aqua.BusinessLogic.ServerSide.Util;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerFileRepositoryManager
    {
        /// <summary>
        /// Builds 32 hex digits from a new Guid, then '-', then 32 hex digits from 16 random bytes,
        /// 65 characters in all.
        /// </summary>
        private static string GetRandomGuid()
        {
            var builder = new StringBuilder(System.Guid.NewGuid().ToString("N"));
            builder.Append('-');
             
            using (var cryptoProvider = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                var salt_bytes = new byte[16];
                cryptoProvider.GetBytes(salt_bytes);

                builder.Append(System.BitConverter.ToString(salt_bytes).Replace("-", string.Empty));

                return builder.ToString();
            }
        }

        private static string _CleanFileName(string _filename)
        {
            var _invalidChars = System.IO.Path.GetInvalidFileNameChars();
            // Drops every invalid file name character, then trims spaces and dots. For example, "
            // re/port.zip. " becomes "report.zip".
            var _result = string.Join(string.Empty, _filename.Split(_invalidChars, System.StringSplitOptions.RemoveEmptyEntries)).Trim().Trim('.');
            return _result;
        }

        public static string PutToRepository(string _fileName, byte[] _fileContent)
        {
            var _cleanedFileName = _CleanFileName(_fileName);

            // create file guid
            string _fileGuid = GetRandomGuid();

            // create target directory
            string _fileRepDir = ServiceLocator.ServiceProvider.GetRequiredService<IServerDirectoryHelper>().FileRepositoryDirectory;
            var _targetDir = string.Format("{0}{1}{2}", _fileRepDir, Path.DirectorySeparatorChar, _fileGuid);
            // Each stored file gets a fresh directory, so the directory holds only this one file.
            System.IO.Directory.CreateDirectory(_targetDir);


            var _targetFile = string.Format("{0}{1}{2}", _targetDir, Path.DirectorySeparatorChar, _cleanedFileName);
            System.IO.File.WriteAllBytes(_targetFile, _fileContent);

            return _fileGuid;
        }

        public static System.Tuple<string, byte[]> GetFromRepository(string _fileGuid)
        {
            // Removes every character except hex digits and hyphens, so the id cannot carry path
            // separators or dots. Ids made by GetRandomGuid pass through unchanged.
            var _cleanedGuid = _CleanGuidRegex.Replace(_fileGuid, string.Empty);

            string _fileRepDir = ServiceLocator.ServiceProvider.GetRequiredService<IServerDirectoryHelper>().FileRepositoryDirectory;
            var _dirInfo = new System.IO.DirectoryInfo(string.Format("{0}{1}{2}", _fileRepDir, Path.DirectorySeparatorChar, _cleanedGuid));
            if (_dirInfo.Exists)
            {
                // The first file is taken, relying on the one-file-per-directory layout that
                // PutToRepository creates.
                var _fileInfo = _dirInfo.GetFiles().FirstOrDefault();
                if (_fileInfo != null)
                {
                    byte[] _fileContent = System.IO.File.ReadAllBytes(_fileInfo.FullName);
                    return new System.Tuple<string, byte[]>(_fileInfo.Name, _fileContent);
                }
            }

            // Thrown both when the directory is missing and when it holds no file. The message
            // shows the id as given, not the cleaned one.
            throw new ObjectNotFoundException("Hosted file with id " + _fileGuid + " does not exist");

        }

        private static Regex _CleanGuidRegex = new Regex("[^a-fA-F0-9-]");
    }
}
