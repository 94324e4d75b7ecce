using System;

namespace aqua.Dto.UserView
{
    /// <summary>
    /// The filter of a user view: the filter expression and the text it is shown with. Stored as
    /// XML in the view.
    /// </summary>
    [Serializable]
    public class UserViewFilterData : aquaElement
    {
        /// <summary>
        /// The filter as criteria expression text.
        /// </summary>
        public virtual string Expression { get; set; }

        public virtual string DisplayText { get; set; }

        /// <summary>
        /// Reads the filter of a view; null or empty XML gives null.
        /// </summary>
        public static UserViewFilterData FromXml(string _xml)
        {
            return FromXml<UserViewFilterData>(_xml);
        }
    }
}
