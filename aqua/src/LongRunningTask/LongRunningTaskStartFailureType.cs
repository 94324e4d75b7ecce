namespace aqua.LongRunningTask
{
    public enum LongRunningTaskStartFailureType
    {
        /// <summary>
        /// A running task works on the same items/folders.
        /// </summary>
        PreventedByAnotherLongRunningTask
    }
}
