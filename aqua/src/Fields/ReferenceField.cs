namespace aqua.Fields
{
    /// <summary>
    /// A field of an item type as the user sees it: its property name, title, how it is filtered, searched and
    /// handled in the UI, and which property of the base object / report item / data object holds its value.
    /// </summary>
    public class ReferenceField
    {
        public ReferenceField(string _propertyName, FilterableType _filterableType, string _searchPropertyName, SearchTabSource _searchTabSource,
                              BaseObjectFieldMapping _baseObjectFieldMapping, ReportItemFieldMapping _reportItemFieldMapping, DoObjectFieldMapping _doObjectFieldMapping,
                              HandleMode _handleMode, ITitleMode _titleMode)
        {
            PropertyName = _propertyName;
            FilterableType = _filterableType;
            SearchPropertyName = _searchPropertyName;
            SearchTabSource = _searchTabSource;
            BaseObjectFieldMapping = _baseObjectFieldMapping;
            ReportItemFieldMapping = _reportItemFieldMapping;
            DoObjectFieldMapping = _doObjectFieldMapping;
            HandleMode = _handleMode;
            TitleMode = _titleMode;
        }

        #region Properties

        /// <summary>
        /// Name of the field (as the layouts and filters name it).
        /// </summary>
        public string PropertyName { get; private set; }

        public FilterableType FilterableType { get; private set; }

        /// <summary>
        /// Property used by the search (null: not searchable).
        /// </summary>
        public string SearchPropertyName { get; private set; }

        public SearchTabSource SearchTabSource { get; private set; }

        /// <summary>
        /// Where the value lives on the base object (null: the field has no base object property).
        /// </summary>
        public BaseObjectFieldMapping BaseObjectFieldMapping { get; private set; }

        public ReportItemFieldMapping ReportItemFieldMapping { get; private set; }

        public DoObjectFieldMapping DoObjectFieldMapping { get; private set; }

        public HandleMode HandleMode { get; private set; }

        /// <summary>
        /// Where the title comes from (fixed or from the project template).
        /// </summary>
        public ITitleMode TitleMode { get; private set; }

        /// <summary>
        /// The title shown to the user; set by the <see cref="ReferenceFieldSet"/> from <see cref="TitleMode"/>.
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        /// True if the field holds several values (stored joined, see aqua.Utils.MultiValuesHelper).
        /// </summary>
        public virtual bool IsMultiChoice
        {
            get { return false; }
        }

        /// <summary>
        /// True if values are sorted "naturally" (numbers inside texts by their value).
        /// </summary>
        public virtual bool NaturalSorting
        {
            get { return false; }
        }

        #endregion

        public override string ToString()
        {
            return PropertyName + " (" + Title + ")";
        }
    }
}
