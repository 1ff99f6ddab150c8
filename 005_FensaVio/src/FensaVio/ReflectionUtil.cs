using System.Reflection;

namespace FensaVio
{
    internal static class ReflectionUtil
    {
        /// <summary>
        /// Calls a parameterless instance method by name, public or not.
        /// </summary>
        internal static object InvokeMethod(object obj, string methodName)
        {
            MethodInfo method = obj.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method.Invoke(obj, null);
        }
    }
}
