/*
 * Serializable pair of a type and a URI name, set through the constructor and readable or
 * replaceable through properties.
 */
using System;

namespace aqua.Utils.RemotingModules
{
    [Serializable()]
    public class RemotingModuleDescriptor
    {
        private Type _ManagerType;
        private String _UriName;

        /// <summary>
        /// The parameters share the field names, so the this prefix is what makes the assignments
        /// reach the fields.
        /// </summary>
        public RemotingModuleDescriptor(Type _ManagerType, String _UriName)
        {
            this._ManagerType = _ManagerType;
            this._UriName = _UriName;
        }

        #region Properties
        public Type ManagerType
        {
            get { return _ManagerType; }
            set { _ManagerType = value; }
        }

        public String UriName
        {
            get { return _UriName; }
            set { _UriName = value; }
        }
        #endregion
    }
}
