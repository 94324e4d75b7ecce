using aqua.Dto;
using aqua.Fields;

namespace aqua.DataAccess.Filtering.Variables
{
    /// <summary>
    /// The fields of one object type of a reference field set.
    /// </summary>
    public class TypedRFSWrapper
    {
        private readonly ObjectType _ObjectType;
        private readonly ReferenceFieldSet _ReferenceFieldSet;

        public TypedRFSWrapper(ObjectType _objectType, ReferenceFieldSet _referenceFieldSet)
        {
            _ObjectType = _objectType;
            _ReferenceFieldSet = _referenceFieldSet;
        }

        public ObjectType ObjectType
        {
            get { return _ObjectType; }
        }

        /// <summary>The field with that title, else the field of that property (as the filter check takes them), or null.</summary>
        public AbstractField GetFieldForTitle(string _title)
        {
            return _ReferenceFieldSet.GetFieldForTitle(_ObjectType, _title) ?? _ReferenceFieldSet.GetFieldByPropertyName(_title, _ObjectType);
        }
    }
}
