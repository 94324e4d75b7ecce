/*
 * Contract for a provider returning module descriptors and objects, with startup and shutdown
 * calls.
 */
using System;
using System.Collections.Generic;

namespace aqua.Utils.RemotingModules
{
    public interface IRemotingModuleProvider
    {
        IList<RemotingModuleDescriptor> GetModules();
        IList<Object> GetInternalInterfaces();
        void Startup();
        void Shutdown();
    }
}
