using System.Collections.Generic;
using aqua.Dto.Attachments;

namespace aqua.Dto.Interfaces
{
    /// <summary>
    /// An element that carries attached files.
    /// </summary>
    public interface IAttachable
    {
        IList<HostedFileInfo> AttachedFiles { get; }
    }
}
