using System;
using System.Reflection;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    /// <summary>
    /// Resolves a type name saved with the metadata, also when the saving assembly had another version.
    /// </summary>
    internal static class TypeGetter
    {
        /// <summary>
        /// Returns null when the type is not found.
        /// </summary>
        public static Type GetType(string assemblyQualifiedName)
        {
            if (string.IsNullOrEmpty(assemblyQualifiedName))
                return null;
            Type type = Type.GetType(assemblyQualifiedName, false);
            if (type != null)
                return type;

            // Drop the assembly part and look the full name up in the loaded assemblies.
            int comma = assemblyQualifiedName.IndexOf(',');
            string fullName = comma < 0 ? assemblyQualifiedName : assemblyQualifiedName.Substring(0, comma).Trim();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName, false);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
