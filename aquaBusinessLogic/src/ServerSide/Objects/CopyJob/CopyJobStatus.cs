namespace aqua.BusinessLogic.ServerSide.Objects.CopyJob
{
    /// <summary>
    /// State of a folder copy job. A finished job is deleted, so only these two are stored.
    /// </summary>
    public enum CopyJobStatus
    {
        Active = 0,
        Failure = 1
    }
}
