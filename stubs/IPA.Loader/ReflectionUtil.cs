// Stand-in for the mod loader's reflection helpers (IPA.Utilities.ReflectionUtil): read and write a field or a
// property by name, public or not, on the object's own type or a base type.
using System.Reflection;

namespace IPA.Utilities
{
    public static class ReflectionUtil
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static U GetField<U, T>(this T obj, string fieldName) => (U)Field(obj.GetType(), fieldName).GetValue(obj);

        public static void SetField<T, U>(this T obj, string fieldName, U value) => Field(obj.GetType(), fieldName).SetValue(obj, value);

        public static U GetProperty<U, T>(this T obj, string propertyName) => (U)Property(obj.GetType(), propertyName).GetValue(obj);

        public static void SetProperty<T, U>(this T obj, string propertyName, U value) => Property(obj.GetType(), propertyName).SetValue(obj, value);

        private static FieldInfo Field(System.Type type, string name)
        {
            System.Type start = type;
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Any);
                if (field != null)
                {
                    return field;
                }
            }
            throw new System.MissingFieldException(start.Name, name);
        }

        private static PropertyInfo Property(System.Type type, string name)
        {
            System.Type start = type;
            for (; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(name, Any);
                if (property != null)
                {
                    return property;
                }
            }
            throw new System.MissingMemberException(start.Name, name);
        }
    }
}
