using System;

namespace aqua.Dto
{
    /// <summary>
    /// Kind of an item property, as given by its PropertyAttribute. The code spells some kinds in
    /// several ways (e.g. User, user, USER); <see cref="AquaElementPropertyTypeExtensions.Is"/>
    /// treats those spellings as one kind.
    /// </summary>
    [Serializable]
    public enum AquaElementPropertyType
    {
        None = 0,
        User = 1,
        user = 2,
        USER = 3,
        MultiUser = 4,
        MultiUserSet = 5,
        UserMultiList = 6,
        Text = 7,
        TextPlain = 8,
        LongText = 9,
        longText = 10,
        shortText = 11,
        MemoBox = 12,
        wikiText = 13,
        BBCodeText = 14,
        Integer = 15,
        number = 16,
        Decimal = 17,
        decimalNumber = 18,
        DateTime = 19,
        dateTime = 20,
        Sprint = 21,
        sprint = 22,
        SprintId = 23,
        Requirement = 24,
        RequirementId = 25,
        DropDown = 26,
        DropDownMultiChoice = 27,
        Multiselect = 28,
        MultiFieldValueSet = 29,
        StringViewMultiList = 30,
        ListWithMultiEntriesSelection = 31,
        Rating = 32,
        priority = 33,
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
