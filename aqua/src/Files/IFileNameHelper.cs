namespace aqua.Files
{
    /// <summary>
    /// Checks the names of uploaded files.
    /// </summary>
    public interface IFileNameHelper
    {
        /// <summary>
        /// False for names that must not be stored (empty, path parts, invalid characters, ...).
        /// </summary>
        bool IsValidFileName(string fileName);

        /// <summary>
        /// True if the extension is one of an executable file.
        /// </summary>
        bool HasExecutableExtension(string fileName);

        /// <summary>
        /// The extension in upper case with its leading dot (".PDF"), as the allowed-extension list holds it.
        /// </summary>
        string GetNormalizedExtension(string fileName);
    }
}
