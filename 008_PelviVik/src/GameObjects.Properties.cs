using UnityEngine;

namespace PelviVik
{
    public static partial class GameObjects
    {
        /// <summary>
        /// Gets a property of an Object, if possible
        /// </summary>
        /// <typeparam name="T">Type of property</typeparam>
        /// <param name="obj">Object to get property of</param>
        /// <param name="propertyName">Property name to search for</param>
        /// <param name="property">Property found, if possible</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether property was found</returns>
        public static bool FindProperty<T>(object obj, string propertyName, out T property, bool silent = false)
        {
            try
            {
                property = Reflection.GetProperty<T>(obj, propertyName);
                // A null property value counts as a miss even when the property exists. For value
                // types, "is null" is never true.
                if (property is null)
                {
                    if (!silent)
                    {
                        Logger.Debug(nameof(FindProperty) + ": " + obj.GetType().Name + "." + propertyName + " is null");
                    }
                    return false;
                }
                return true;
            }
            catch
            {
                property = default;
                if (!silent)
                {
                    Logger.Debug(nameof(FindProperty) + ": " + obj?.GetType().Name + "." + propertyName + " not found");
                }
                return false;
            }
        }

        /// <summary>
        /// Gets and initializes the property of an Object, if possible
        /// </summary>
        /// <typeparam name="T">Type of property</typeparam>
        /// <param name="obj">Object to get property of</param>
        /// <param name="propertyName">Property name to search for</param>
        /// <param name="property">Property found, if possible</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether property is initialized</returns>
        public static bool InitializeProperty<T>(object obj, string propertyName, ref T property, bool silent = false)
        {
            if (obj is not null)
            {
                // This follows the same reuse rule as InitializeField. Only a live Component value
                // on a live Component owner skips the lookup.
                if (obj is Component && (obj as Component) != null && (obj as Component).gameObject != null)
                {
                    if (property is not null && property is Component && (property as Component) != null && (property as Component).gameObject != null)
                    {
                        return true;
                    }
                }
            }
            return FindProperty(obj, propertyName, out property, silent);
        }
    }
}
