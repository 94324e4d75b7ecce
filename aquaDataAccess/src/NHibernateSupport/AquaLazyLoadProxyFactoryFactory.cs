using System;
using NHibernate.Bytecode;
using NHibernate.Proxy;

namespace aqua.DataAccess.NHibernateSupport
{
	/// <summary>
	/// This class is a default implementation of IProxyFactoryFactory
	/// It always returns AquaLazyLoadProxyFactory when method BuildProxyFactory is invoked.
	/// </summary>
	public class AquaLazyLoadProxyFactoryFactory : IProxyFactoryFactory
	{
		public IProxyValidator ProxyValidator
		{
			get
			{
				// A new validator is returned on every read; it accepts every method and every
				// type.
				return new AquaProxyValidator();
			}
		}

        public IProxyFactory BuildProxyFactory() {
            return new AquaLazyLoadProxyFactory(); 
        }

        /// <summary>
        /// Every entity type is reported as instrumented, whatever type is passed.
        /// </summary>
        public bool IsInstrumented(Type entityClass)
		{
			return true;
		}

		public bool IsProxy(object entity)
		{
			// Only NHibernate proxy instances count as proxies; plain entities return false.
			return (entity is INHibernateProxy);
		}
	}
}
