/*
 * Describes an external project's configuration as a titled item list, exportable as XML text.
 */
using System.Collections.Generic;


namespace aqua.External.ProjectConfig.Common
{
    public interface IExternalProjectConfig
    {
        string Title { get; }
        IList<IExternalItem> Items { get; }

        string ToXMLString();
    }
}
