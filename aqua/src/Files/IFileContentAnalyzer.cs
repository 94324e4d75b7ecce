namespace aqua.Files
{
    /// <summary>
    /// Looks at the first bytes of an uploaded file.
    /// </summary>
    public interface IFileContentAnalyzer
    {
        /// <summary>
        /// How many leading bytes <see cref="IsFileExecutable"/> needs.
        /// </summary>
        int RequiredLength { get; }

        /// <summary>
        /// True if the bytes are the start of an executable.
        /// </summary>
        bool IsFileExecutable(byte[] fileHeader);
    }
}
