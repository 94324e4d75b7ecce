using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// A recording stand-in for an interface (NHibernate's ISession, IQuery, ITransaction ...),
    /// built on the framework's transparent proxies. Each call is recorded with its arguments;
    /// the answer comes from the handler, else the proxy itself for methods returning the
    /// interface (fluent calls), else the default value of the return type.
    /// </summary>
    internal class InterfaceFake<T> : RealProxy where T : class
    {
        private readonly Func<MethodInfo, object[], object> _Handler;

        public InterfaceFake(Func<MethodInfo, object[], object> handler = null) : base(typeof(T))
        {
            _Handler = handler;
        }

        public List<KeyValuePair<string, object[]>> Calls { get; } = new List<KeyValuePair<string, object[]>>();

        public T Instance
        {
            get { return (T)GetTransparentProxy(); }
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            Calls.Add(new KeyValuePair<string, object[]>(method.Name, args));
            object result = _Handler?.Invoke(method, args);
            if (result == null && method.ReturnType != typeof(void))
            {
                if (method.ReturnType.IsAssignableFrom(typeof(T)))
                {
                    result = GetTransparentProxy();
                }
                else if (method.ReturnType.IsValueType)
                {
                    result = Activator.CreateInstance(method.ReturnType);
                }
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
