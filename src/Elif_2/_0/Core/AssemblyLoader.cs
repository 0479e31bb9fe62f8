/*
 * Loads an assembly by name and resolves a type from it; as a MarshalByRefObject it can be called
 * across AppDomains.
 */
using System;
using System.Reflection;
using System.Security.Policy;

namespace Elif_2._0.Core
{
    class AssemblyLoader:MarshalByRefObject
    {
        public void WorkWithType(string assemblyName, string typeName)
        {
            Assembly asm = Assembly.Load(assemblyName);
            Type t = asm.GetType(typeName);
        }
    }
}
