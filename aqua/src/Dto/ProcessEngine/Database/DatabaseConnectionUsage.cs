/*
 * Records one place that uses a database connection. ConnectionId points to DatabaseConnection.Id,
 * and the project, folder, item and test step fields locate the item and step that hold the usage.
 */
using System;

namespace aqua.Dto.ProcessEngine.Database
{
    [Serializable]
    public class DatabaseConnectionUsage
    {
        /// <summary>A test step (or script) that uses a database connection.</summary>
        public virtual int ConnectionId { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual int FolderId { get; set; }
        public virtual int ItemId { get; set; }
        public virtual ObjectType ItemType { get; set; }
        public virtual string ItemName { get; set; }
        public virtual int TestStepIndex { get; set; }
        public virtual string TestStepName { get; set; }
    }
}
