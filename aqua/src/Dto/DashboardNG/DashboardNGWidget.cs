using System;
using Newtonsoft.Json;

namespace aqua.Dto.DashboardNG
{
    [Serializable]
    public class DashboardNGWidget
    {
        public virtual int Id { get; set; }
        public virtual int DashboardNGId { get; set; }
        /// <summary>Widget kind, e.g. "Chart"; the data loader is "{Type}WidgetDataLoader".</summary>
        public virtual string Type { get; set; }
        public virtual int Position { get; set; }
        public virtual int? ProjectId { get; set; }
        public virtual int? FolderId { get; set; }
        public virtual bool Recursive { get; set; }
        /// <summary>The widget model as JSON with type names (see GetModel).</summary>
        public virtual string Model { get; set; }

        private static readonly JsonSerializerSettings ModelSerializerSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>The stored model; its DataSpecification keeps its concrete type.</summary>
        public virtual DashboardNGWidgetModel GetModel()
        {
            if (string.IsNullOrEmpty(Model))
            {
                return new DashboardNGWidgetModel();
            }
            return JsonConvert.DeserializeObject<DashboardNGWidgetModel>(Model, ModelSerializerSettings);
        }
    }
}
