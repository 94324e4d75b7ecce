/*
 * A newer-style dashboard with its owner, title, a layout size string in the client's format, and
 * its creation and change timestamps. It also lists its widgets and the project and role shares it
 * is published with.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.DashboardNG
{
    [Serializable]
    public class DashboardNG
    {
        public virtual int Id { get; set; }
        public virtual string Title { get; set; }
        /// <summary>Layout size of the dashboard as the web client stores it.</summary>
        public virtual string Size { get; set; }
        public virtual User Owner { get; set; }
        public virtual DateTime DateCreated { get; set; }
        public virtual DateTime LastModified { get; set; }
        public virtual IList<DashboardNGWidget> Widgets { get; set; }
        public virtual IList<DashboardNGShareProject> ProjectShares { get; set; }
    }
}
