/*
 * Keeps one process-wide registry that maps a type to a service instance. Code registers
 * implementations by type and later fetches them with GetService.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace aqua.Services
{
    public class ServiceLocator
    {
        static ServiceLocator _Instance = new ServiceLocator();
        public static ServiceLocator Instance
        {
            get { return ServiceLocator._Instance; }
        }

        IDictionary<Type, IService> _RegisteredServices = new Dictionary<Type, IService>();
        
        public void RegisterService(Type _serviceType, IService _service)
        {
            // Indexer assignment replaces an earlier registration for the same type instead of
            // throwing.
            _RegisteredServices[_serviceType] = _service;
        }

        public T GetService<T>() where T : IService
        {
            Type key = typeof(T);
            // Lookup uses exactly typeof(T), so a service registered under any other type is not
            // found and default(T) is returned.
            if (_RegisteredServices.ContainsKey(key))
                return (T)_RegisteredServices[key];
            else
                return default(T);
        }
    }
}
