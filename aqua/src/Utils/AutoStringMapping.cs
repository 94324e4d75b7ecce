namespace aqua.Utils
{
    /// <summary>
    /// One pair found by <see cref="MappingHelper.AutoMap"/>: a left and a right string and how well they match.
    /// </summary>
    public class AutoStringMapping
    {
        public string Left { get; set; }

        public string Right { get; set; }

        /// <summary>
        /// True if the pair was matched (a left string without a match has false).
        /// </summary>
        public bool Mapped { get; set; }

        /// <summary>
        /// Similarity score of the pair (higher is better).
        /// </summary>
        public int Score { get; set; }
    }
}
