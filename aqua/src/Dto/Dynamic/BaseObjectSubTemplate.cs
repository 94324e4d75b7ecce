/*
 * Holds the field value sets of an item's sub template.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.TestSet;

namespace aqua.Dto.Dynamic
{
    [Serializable]
    public class BaseObjectSubTemplate
    {
        public virtual IList<SubTemplateFieldValueSet> ValueSets { get; set; }
    }
}
