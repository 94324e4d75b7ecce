/*
 * Runs remote calls that return nothing through the same wrapper as RemoteCall<object>.
 * GetDelegate turns the void delegate into one that returns null, so the base stores a null
 * result. The non-generic static Execute overloads build this wrapper and run it at once. The
 * generic overloads skip this class and build RemoteCall<T> directly.
 */
using aquaSyncConfiguration.Connectivity.Remote;

namespace aquaSyncConfiguration.Connectivity.Remote
{
    /// <summary>
    /// Wraps a call to remote server.
    /// </summary>
    public class RemoteCall : RemoteCall<object>
    {
        public delegate void RemoteCallDelegate();

        public static void Execute(RemoteCallDelegate _delegate)
        {
            var wrapper = new RemoteCall(_delegate);
            wrapper.Execute();
        }

        public static void Execute(RemoteCallDelegate _delegate, RemoteCallParameters _params)
        {
            var wrapper = new RemoteCall(_delegate);
            wrapper.Execute(_params);
        }

        public static T Execute<T>(RemoteCall<T>.RemoteCallDelegate _delegate)
        {
            var wrapper = new RemoteCall<T>(_delegate);
            return wrapper.Execute();
        }

        public static T Execute<T>(RemoteCall<T>.RemoteCallDelegate _delegate, RemoteCallParameters _params)
        {
            var wrapper = new RemoteCall<T>(_delegate);
            return wrapper.Execute(_params);
        }

        public RemoteCall(RemoteCallDelegate _delegate)
            :
            base(GetDelegate(_delegate))
        {
            
        }

        /// <summary>
        /// For example, a delegate that calls Save() becomes one that calls Save() and returns
        /// null; the base class casts only a non-null result, so nothing is cast.
        /// </summary>
        protected static RemoteCall<object>.RemoteCallDelegate GetDelegate(RemoteCallDelegate _delegate)
        {
            RemoteCall<object>.RemoteCallDelegate d = delegate
                                                          {
                                                              _delegate();
                                                              return null;
                                                          };
            return d;
        }

        /// <summary>
        /// Hides the base Execute to discard its object result, which is null here whenever no
        /// error is thrown.
        /// </summary>
        public new void Execute()
        {
            base.Execute();
        }


    }
}
