using aqua.Fields;

namespace aqua.Workflow.Engine
{
    /// <summary>
    /// The fields a workflow of an item type works with.
    /// </summary>
    public interface IWorkflowFieldSetInfo
    {
        /// <summary>
        /// The field with the property name (<see cref="ReferenceField.PropertyName"/>); null if the item type has none.
        /// </summary>
        AbstractField GetField(string _propertyName);
    }
}
