using UnityEngine;

namespace PelviVik
{
    public static partial class GameObjects
    {
        /// <summary>
        /// Gets a field of an Object, if possible
        /// </summary>
        /// <typeparam name="T">Type of field</typeparam>
        /// <param name="obj">Object to get field of</param>
        /// <param name="fieldName">Field name to search for</param>
        /// <param name="field">Field found, if possible</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether field was found</returns>
        public static bool FindField<T>(object obj, string fieldName, out T field, bool silent = false)
        {
            try
            {
                field = Reflection.GetField<T>(obj, fieldName);
                // The call succeeds but yields null when the field exists and holds null. That
                // case is logged as "is null", while an exception is logged as "not found".
                if (field is null)
                {
                    if (!silent)
                    {
                        Logger.Debug(nameof(FindField) + ": " + obj.GetType().Name + "." + fieldName + " is null");
                    }
                    return false;
                }
                return true;
            }
            catch
            {
                field = default;
                if (!silent)
                {
                    Logger.Debug(nameof(FindField) + ": " + obj?.GetType().Name + "." + fieldName + " not found");
                }
                return false;
            }
        }

        /// <summary>
        /// Gets and initializes the field of an Object, if possible
        /// </summary>
        /// <typeparam name="T">Type of field</typeparam>
        /// <param name="obj">Object to get field of</param>
        /// <param name="fieldName">Field name to search for</param>
        /// <param name="field">Field found, if possible</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether field is initialized</returns>
        public static bool InitializeField<T>(object obj, string fieldName, ref T field, bool silent = false)
        {
            if (obj is not null)
            {
                // The cached value is reused only when both obj and the value are live Unity
                // Components. Any other value type is fetched again on every call.
                if (obj is Component && (obj as Component) != null && (obj as Component).gameObject != null)
                {
                    if (field is not null && field is Component && (field as Component) != null && (field as Component).gameObject != null)
                    {
                        return true;
                    }
                }
            }
            return FindField(obj, fieldName, out field, silent);
        }
    }
}
