using System;

namespace aqua.Dto.Reports.Store
{
    [Serializable]
    public class ReportDefinition : ReportDefinitionInfo
    {
        /// <summary>The report layout as the report designer saves it.</summary>
        public virtual byte[] Definition { get; set; }

        /// <summary>An unsaved copy (Id 0, Version 0) with its own layout bytes.</summary>
        public virtual ReportDefinition GetTransientCopy()
        {
            var copy = (ReportDefinition)MemberwiseClone();
            copy.Id = 0;
            copy.Version = 0;
            copy.Definition = Definition == null ? null : (byte[])Definition.Clone();
            return copy;
        }
    }
}
