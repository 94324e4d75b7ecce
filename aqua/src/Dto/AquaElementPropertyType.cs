using System;

namespace aqua.Dto
{
    /// <summary>
    /// Kind of an item property, as given by its PropertyAttribute. The code names some kinds in
    /// several ways (e.g. User, user, USER; the Jira sync reads rich text as wikiText and dropdown
    /// values as priority; the data fetch selects a sprint reference as SprintId); those names are
    /// aliases of one value.
    /// </summary>
    [Serializable]
    public enum AquaElementPropertyType
    {
        None = 0,
        User = 1,
        user = User,
        USER = User,
        MultiUser = 4,
        MultiUserSet = 5,
        UserMultiList = 6,
        Text = 7,
        TextPlain = 8,
        LongText = 9,
        longText = LongText,
        shortText = 11,
        MemoBox = 12,
        wikiText = Text,
        BBCodeText = 14,
        Integer = 15,
        number = Integer,
        Decimal = 17,
        decimalNumber = Decimal,
        DateTime = 19,
        dateTime = DateTime,
        Sprint = 21,
        sprint = Sprint,
        SprintId = Sprint,
        Requirement = 24,
        RequirementId = 25,
        DropDown = 26,
        DropDownMultiChoice = 27,
        Multiselect = 28,
        MultiFieldValueSet = 29,
        StringViewMultiList = 30,
        ListWithMultiEntriesSelection = 31,
        Rating = 32,
        priority = DropDown,
        name = 34,
        file = 35,
        Parameters = 36,
        Normparameters = 37,
        Collection = 38,
        CONTAINER = 39,
        STORAGE = 40,
        CONTAINER_ID = 41,
        STORAGE_ID = 42,
        USER_ID = 43,
    }

    /// <summary>
    /// Helpers on <see cref="AquaElementPropertyType"/>.
    /// </summary>
    public static class AquaElementPropertyTypeExtensions
    {
        /// <summary>
        /// True if the property is of the given kind; spellings that differ only in case (and
        /// decimalNumber for Decimal) count as the same kind.
        /// </summary>
        public static bool Is(this AquaElementPropertyType _type, AquaElementPropertyType _kind)
        {
            return _type == _kind || string.Equals(Normalize(_type), Normalize(_kind), StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(AquaElementPropertyType _type)
        {
            return _type == AquaElementPropertyType.decimalNumber ? AquaElementPropertyType.Decimal.ToString() : _type.ToString();
        }
    }
}
