using System;
using aqua.Fields.Update;

namespace aqua.Workflow.Engine
{
    /// <summary>
    /// An update that adds an enclosure to the item. Callers recognise it by its type: it needs the right to edit
    /// fields whatever field name it carries.
    /// </summary>
    [Serializable]
    public class NewEnclosureUpdater : FieldUpdater
    {
        public NewEnclosureUpdater()
        {
        }

        public NewEnclosureUpdater(string _fieldName, object _value)
            : base(_fieldName, _value)
        {
        }
    }
}
