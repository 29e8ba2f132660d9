/*
 * Reflection helpers that read properties by name. When several public properties share a name, as
 * when a derived class redeclares one, FilterOutHiddenProperties keeps the one with the most
 * derived type and drops the rest. The lookups and value readers build on that filtered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AutomationManager.Workflow.Utilities
{
    internal static class TypeExtensions
    {
        private static IEnumerable<PropertyInfo> FilterOutHiddenProperties(
                        IEnumerable<PropertyInfo> properties)
        {
            var duplicatedProps = properties.GroupBy(p => p.Name).Where(g => g.Count() > 1);
            var hiddenProps = Enumerable.Empty<PropertyInfo>();

            foreach (var group in duplicatedProps)
            {
                // Aggregate keeps prop2 whenever prop1's type is assignable from it. For an object
                // and a string property the string one is kept, in either order. For unrelated
                // types the earlier property stays.
                var accesibleProperty = group.Aggregate((prop1, prop2) =>
                    prop1.PropertyType.IsAssignableFrom(prop2.PropertyType) ? prop2 : prop1);
                hiddenProps = hiddenProps.Concat(group.Where(p => p != accesibleProperty));
            }

            return properties.Except(hiddenProps);
        }

        public static IEnumerable<PropertyInfo> GetPropertiesOfType(this Type type, Type propertyType)
        {
            var properties = FilterOutHiddenProperties(type.GetProperties());
            return properties.Where(p => propertyType.IsAssignableFrom(p.PropertyType));
        }

        public static IEnumerable<PropertyInfo> GetPropertiesOfType<T>(this Type type)
        {
            return type.GetPropertiesOfType(typeof(T));
        }

        public static bool HasProperty(this Type type, string propertyName)
        {
            return type.GetProperties().Any(p => p.Name == propertyName);
        }

        /// <summary>
        /// Filtering by object matches every property, so this applies only the hidden-property
        /// filter. First then throws InvalidOperationException when no property has that name.
        /// </summary>
        public static PropertyInfo GetAccesibleProperty(this Type type, string propertyName)
        {
            var properties = type.GetPropertiesOfType(typeof(object));
            return properties.First(p => p.Name == propertyName);
        }

        /// <summary>
        /// Returns default(T) when obj's runtime type has no property of that name. When T is
        /// string, a non-null value is converted with ToString, so any property can be read as
        /// text.
        /// </summary>
        public static T GetPropertyValueOrDefault<T>(this Type type, object obj, string propertyName)
        {
            if (!obj.GetType().HasProperty(propertyName))
            {
                return default(T);
            }

            object propertyValue = obj.GetType().GetAccesibleProperty(propertyName).GetValue(obj, null);

            if (typeof(T) == typeof(string) && propertyValue != null)
            {
                return (T) (object)propertyValue.ToString();
            }

            return (T) propertyValue;
        }

        /// <summary>
        /// Unlike GetPropertyValueOrDefault, a missing property throws here and the value is cast
        /// directly to T.
        /// </summary>
        public static T GetPropertyValue<T>(this Type type, object obj, string propertyName)
        {
            return (T)obj.GetType().GetAccesibleProperty(propertyName).GetValue(obj, null);
        }
    }
}
