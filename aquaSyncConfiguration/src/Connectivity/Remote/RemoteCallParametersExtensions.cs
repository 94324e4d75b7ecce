namespace aquaSyncConfiguration.Connectivity.Remote
{
    /// <summary>
    /// Reads the option flags of a remote call.
    /// </summary>
    public static class RemoteCallParametersExtensions
    {
        /// <summary>
        /// True if every flag of <paramref name="_flag"/> is set.
        /// </summary>
        public static bool Has(this RemoteCallParameters _parameters, RemoteCallParameters _flag)
        {
            return (_parameters & _flag) == _flag;
        }

        /// <summary>
        /// True if none of the flags of <paramref name="_flag"/> is set.
        /// </summary>
        public static bool DontHave(this RemoteCallParameters _parameters, RemoteCallParameters _flag)
        {
            return (_parameters & _flag) == 0;
        }
    }
}
