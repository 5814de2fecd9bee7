/*
 * Reads an assembly out of a manifest resource into a byte array, loads it from those bytes and
 * records it under its full name so Get can return it later. Both the write and the lookup take a
 * lock on the dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RentaZo.Helpers
{
    /// <summary>
    /// Loads assemblies bundled as manifest resources of this exe and keeps them by full name.
    /// </summary>
    public static class EmbeddedAssembly
    {
        private static Dictionary<string, Assembly> mAssemblies = new Dictionary<string, Assembly>();

        public static void Load(string embeddedResource, string fileName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource))
            {
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                Assembly assembly = Assembly.Load(data);
                Log.v("EmbeddedAssembly", fileName + " -> " + assembly.FullName);
                lock (mAssemblies)
                {
                    // Indexer assignment, so loading an assembly with the same full name again
                    // replaces the entry instead of throwing.
                    mAssemblies[assembly.FullName] = assembly;
                }
            }
        }

        public static Assembly Get(string assemblyFullName)
        {
            Assembly assembly;
            lock (mAssemblies)
            {
                mAssemblies.TryGetValue(assemblyFullName, out assembly);
            }
            // Null when no assembly with exactly that full name was loaded.
            return assembly;
        }
    }
}
