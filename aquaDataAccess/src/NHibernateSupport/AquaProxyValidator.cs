using System;
using System.Collections.Generic;
using System.Reflection;
using NHibernate.Proxy;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// Custom implemenation of NHibernate's IProxyValidator, which allows final methods to be proxied.
    /// In NH, it is not allowed to proxy final methods, but since we are using just our own AquaLazyLoadProxyFactory,
    /// we can proxy everything we want and ignore possible consequences. In our entity mapping classes, the dynamic lazy loading
    /// is just another default setting for all properties and collections, like Cascade def has etc. In order to allow special entities
    /// to define lazy loading for properties/collections manually with fetch="join", we need to allow this validation to return true
    /// for all methods including final ones.
    /// </summary>
	public class AquaProxyValidator : IProxyValidator
	{
        /// <summary>
        /// Every method is accepted, non-virtual ones included, so no single method stops an entity
        /// from being proxied.
        /// </summary>
        public bool IsProxeable(MethodInfo method) {
            return true;
        }

        /// <summary>
        /// An empty list means no validation errors, so every type passes as proxyable.
        /// </summary>
        public ICollection<string> ValidateType(System.Type type)
		{
			return (new List<string>());
		}
	}
}
