// Stand-in for the maker's Talrenia.Common library: holds only what Talrenia.CodeMaintenance calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Talrenia.Common.Helpers
{
    /// <summary>
    /// Finds types in the assemblies loaded into the application.
    /// </summary>
    public class TypeLoader
    {
        public static TypeLoader Instance { get; } = new TypeLoader();

        /// <summary>
        /// Returns every loaded type that can be assigned to T.
        /// </summary>
        public IEnumerable<Type> FindImplementingTypes<T>()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .Where(t => typeof(T).IsAssignableFrom(t));
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }

    /// <summary>
    /// Reads and writes properties by name.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Copies each readable property of source to the writable property of target with the
        /// same name and a type that can hold the value.
        /// </summary>
        public static void ReflectionCopy(this object source, object target)
        {
            foreach (PropertyInfo from in source.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                PropertyInfo to = target.GetType().GetProperty(from.Name);
                if (to != null && to.CanWrite && to.PropertyType.IsAssignableFrom(from.PropertyType))
                {
                    to.SetValue(target, from.GetValue(source));
                }
            }
        }

        /// <summary>
        /// Returns the named property's value, or defaultValue when there is no such property or
        /// its value is null.
        /// </summary>
        public static T ReflectionGetValue<T>(this object source, string name, T defaultValue)
        {
            object value = source.GetType().GetProperty(name)?.GetValue(source);
            return value is T typed ? typed : defaultValue;
        }

        /// <summary>
        /// Sets the named property; a missing property throws only when throwIfMissing is set.
        /// </summary>
        public static void ReflectionSetValue(this object target, string name, object value, bool throwIfMissing)
        {
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null)
            {
                if (throwIfMissing)
                {
                    throw new ArgumentException($"Property {name} not found on {target.GetType().Name}");
                }
                return;
            }
            property.SetValue(target, value);
        }
    }
}
