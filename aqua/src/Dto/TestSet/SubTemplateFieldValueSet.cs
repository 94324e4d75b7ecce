/*
 * A serializable pair of an identifier string and a list of field values, with no logic of its
 * own.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.Customization;

namespace aqua.Dto.TestSet
{
    [Serializable]
    public class SubTemplateFieldValueSet
    {
        public virtual string UniqueId { get; set; }
        public virtual IList<FieldValue> FieldValues { get; set; }
    }
}
