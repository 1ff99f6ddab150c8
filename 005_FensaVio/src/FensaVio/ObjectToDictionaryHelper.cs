/*
 * Gathers an object's public instance fields, then properties, whose declared type is exactly T
 * into a dictionary keyed by member name.
 */
using System.Collections.Generic;
using System.Reflection;

namespace FensaVio
{
    internal static class ObjectToDictionaryHelper
    {
        /// <summary>
        /// The object's public instance fields and properties of type T, by member name.
        /// </summary>
        internal static Dictionary<string, T> ToDictionary<T>(object obj)
        {
            Dictionary<string, T> dict = new Dictionary<string, T>();
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Exact type match: members declared as a subtype or nullable form of T are left
                // out.
                if (field.FieldType == typeof(T))
                    dict[field.Name] = (T)field.GetValue(obj);
            }
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped because they cannot be read without arguments; a property
                // with the same name as a field overwrites it.
                if (property.PropertyType == typeof(T) && property.GetIndexParameters().Length == 0)
                    dict[property.Name] = (T)property.GetValue(obj);
            }
            return dict;
        }
    }
}
