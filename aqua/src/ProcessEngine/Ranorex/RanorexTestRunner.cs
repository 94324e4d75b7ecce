/*
 * Loads a test assembly in the AppDomain hosting this object, creates its aqua.ProjectExecutor
 * through the parameterless constructor and calls Start. A resolve handler finds missing
 * dependencies in the base folder.
 */
using System;
using System.IO;
using System.Reflection;

namespace aqua.ProcessEngine.Ranorex
{
    public class RanorexTestRunner : MarshalByRefObject
    {
        public void RunAssembly(string _assemblyPath, string _assemblyBasePath)
        {
            Environment.CurrentDirectory = _assemblyBasePath;
            // This must be set before the handler below can fire, because the handler builds its
            // paths from it.
            _AssemblyBasePath = _assemblyBasePath;
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            Assembly asm = Assembly.LoadFile(_assemblyPath);
            Type t = asm.GetType("aqua.ProjectExecutor");

            var constructor = t.GetConstructor(Type.EmptyTypes);
            object obj_aqua = constructor.Invoke(null);
            
            var method = t.GetMethod("Start");
            method.Invoke(obj_aqua, null);
        }

        private string _AssemblyBasePath = null;

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string path = Path.Combine(_AssemblyBasePath, new AssemblyName(args.Name).Name + ".dll");
            // Returning null leaves the load to fail normally.
            if (!File.Exists(path)) return null;

            var asm = Assembly.LoadFrom(path);
            return asm;
        }
    }
}
