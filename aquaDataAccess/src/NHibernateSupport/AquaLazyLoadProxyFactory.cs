using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using NHibernate.Engine;
using NHibernate.Proxy;
using NHibernate.Type;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// Creates the lazy-load proxies of entities. An entity X for which the DTO assembly defines
    /// "XLazyLoadProxy" (X's subclass implementing INHibernateProxy with a settable
    /// HibernateLazyInitializer) gets an instance of that class, holding only its id and the
    /// initializer; LazyProxyVisitor replaces such proxies by loaded objects before they leave
    /// the server. Any other entity gets NHibernate's own generated proxy.
    /// </summary>
    public class AquaLazyLoadProxyFactory : AbstractProxyFactory
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(AquaLazyLoadProxyFactory));

        private static readonly ConcurrentDictionary<Type, Type> _ProxyTypes = new ConcurrentDictionary<Type, Type>();

        /// <summary>NHibernate's own proxy factory, used for entities without an aqua proxy class.</summary>
        private readonly StaticProxyFactory _DefaultFactory = new StaticProxyFactory();

        public override void PostInstantiate(string entityName, Type persistentClass, ISet<Type> interfaces, MethodInfo getIdentifierMethod,
            MethodInfo setIdentifierMethod, IAbstractComponentType componentIdType, bool isClassProxy)
        {
            base.PostInstantiate(entityName, persistentClass, interfaces, getIdentifierMethod, setIdentifierMethod, componentIdType, isClassProxy);
            if (GetAquaProxyType(persistentClass) == null)
            {
                _DefaultFactory.PostInstantiate(entityName, persistentClass, interfaces, getIdentifierMethod, setIdentifierMethod, componentIdType, isClassProxy);
            }
        }

        public override object GetFieldInterceptionProxy(object instanceToWrap)
        {
            return _DefaultFactory.GetFieldInterceptionProxy(instanceToWrap);
        }

        public override INHibernateProxy GetProxy(object id, ISessionImplementor session)
        {
            Type proxyType = GetAquaProxyType(PersistentClass);
            if (proxyType == null)
            {
                return _DefaultFactory.GetProxy(id, session);
            }

            var proxy = (INHibernateProxy)Activator.CreateInstance(proxyType);
            var initializer = new AquaLazyInitializer(EntityName, PersistentClass, id, session);
            PropertyInfo initializerProperty = proxyType.GetProperty("HibernateLazyInitializer");
            initializerProperty.SetValue(proxy, initializer, null);
            if (SetIdentifierMethod != null)
            {
                SetIdentifierMethod.Invoke(proxy, new[] { id });
            }
            return proxy;
        }

        /// <summary>The "XLazyLoadProxy" class of the entity class X, or null.</summary>
        internal static Type GetAquaProxyType(Type persistentClass)
        {
            if (persistentClass == null)
            {
                return null;
            }
            return _ProxyTypes.GetOrAdd(persistentClass, type =>
            {
                Type candidate = type.Assembly.GetType(type.FullName + "LazyLoadProxy", false);
                if (candidate == null || !type.IsAssignableFrom(candidate) || !typeof(INHibernateProxy).IsAssignableFrom(candidate)
                    || candidate.GetConstructor(Type.EmptyTypes) == null)
                {
                    return null;
                }
                PropertyInfo initializerProperty = candidate.GetProperty("HibernateLazyInitializer");
                if (initializerProperty == null || !initializerProperty.CanWrite)
                {
                    _Log.WarnFormat("{0} has no settable HibernateLazyInitializer; NHibernate's proxy is used for {1}", candidate, type);
                    return null;
                }
                return candidate;
            });
        }
    }

    /// <summary>
    /// Initializer of the aqua proxies: loads the entity through the session on Initialize /
    /// GetImplementation.
    /// </summary>
    [Serializable]
    public class AquaLazyInitializer : AbstractLazyInitializer
    {
        private readonly Type _PersistentClass;

        public AquaLazyInitializer(string entityName, Type persistentClass, object id, ISessionImplementor session)
            : base(entityName, id, session)
        {
            _PersistentClass = persistentClass;
        }

        public override Type PersistentClass
        {
            get { return _PersistentClass; }
        }
    }
}
