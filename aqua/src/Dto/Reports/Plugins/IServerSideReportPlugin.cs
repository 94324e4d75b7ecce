namespace aqua.Dto.Reports.Plugins
{
    /// <summary>
    /// A report plugin the server loads from its report plugins directory and runs over a generated report
    /// when the report options name its <see cref="ServerSideReportPluginDescriptor.UniqueCode"/>.
    /// </summary>
    public interface IServerSideReportPlugin
    {
        ServerSideReportPluginDescriptor GetDescriptor();

        /// <summary>
        /// Works on the report in place (adds or changes its data) before it goes to the client.
        /// </summary>
        void Execute(Report _report);
    }
}
