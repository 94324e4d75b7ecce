namespace aqua.Logging
{
    /// <summary>
    /// Who and what a log event belongs to; each value may be unknown (null).
    /// </summary>
    public class LoggingContext
    {
        public int? CustomerId { get; set; }

        public int? UserId { get; set; }

        public string SessionId { get; set; }

        /// <summary>
        /// The end-to-end id of the request (see aqua.Remoting.CallContextDataHelper).
        /// </summary>
        public string TraceId { get; set; }
    }
}
