// Stands in for the Java class lookup of the Android runtime: finds stand-in and app types by their
// [Register] Java name or by their .NET full name among the loaded assemblies.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace StandIn
{
    internal static class Types
    {
        private static readonly ConcurrentDictionary<string, Type> cache = new ConcurrentDictionary<string, Type>();

        internal static Type ByJavaName(string name)
        {
            return Find("java:" + name, t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name);
        }

        internal static Type ByFullName(string name)
        {
            return Find("net:" + name, t => t.FullName == name);
        }

        /// <summary>Misses are not cached: the assembly that holds the type may load later.</summary>
        private static Type Find(string key, Func<Type, bool> match)
        {
            if (!cache.TryGetValue(key, out var type))
            {
                type = AllTypes().FirstOrDefault(match);
                if (type != null)
                {
                    cache[key] = type;
                }
            }
            return type;
        }

        internal static System.Collections.Generic.IEnumerable<Type> AllTypes()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types)
                {
                    yield return type;
                }
            }
        }
    }
}
