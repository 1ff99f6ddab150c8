using System;

namespace PelviVik
{
    public static partial class GameObjects
    {
        /// <summary>
        /// Gets a method of an Object as a delegate, if possible
        /// </summary>
        /// <typeparam name="T">Type of delegate, whose parameters pick the overload</typeparam>
        /// <param name="obj">Object to get method of</param>
        /// <param name="methodName">Method name to search for</param>
        /// <param name="method">Method found, if possible</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether method was found</returns>
        public static bool FindMethod<T>(object obj, string methodName, out T method, bool silent = false) where T : Delegate
        {
            try
            {
                method = MethodAccessor<T>.GetDelegate(obj, methodName);
                return true;
            }
            catch
            {
                method = null;
                if (!silent)
                {
                    Logger.Debug(nameof(FindMethod) + ": " + obj?.GetType().Name + "." + methodName + " not found");
                }
                return false;
            }
        }

        /// <summary>
        /// Gets and initializes the method of an Object, if possible
        /// </summary>
        /// <typeparam name="T">Type of delegate</typeparam>
        /// <param name="obj">Object to get method of</param>
        /// <param name="methodName">Method name to search for</param>
        /// <param name="method">Method found, if possible</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether method is initialized</returns>
        public static bool InitializeMethod<T>(object obj, string methodName, ref T method, bool silent = false) where T : Delegate
        {
            if (method != null)
            {
                return true;
            }
            return FindMethod(obj, methodName, out method, silent);
        }
    }
}
