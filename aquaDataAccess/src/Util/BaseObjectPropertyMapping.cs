/*
 * Holds one reflected property with its AquaElementPropertyType and an integer index, as a plain
 * record whose three public fields are set once by the constructor.
 */
using System;
using System.Reflection;
using aqua.Dto;
using aqua.Utils;

namespace aqua.DataAccess.Util
{
    class BaseObjectPropertyMapping
    {
        public PropertyInfo PropertyInfo;
        public AquaElementPropertyType PropertyType;        
        public int Index;

        public BaseObjectPropertyMapping(PropertyInfo _propInfo, AquaElementPropertyType _propType, int _index)
        {
            this.PropertyInfo = _propInfo;
            this.PropertyType = _propType;
            
            this.Index = _index;
        }
    }
}
