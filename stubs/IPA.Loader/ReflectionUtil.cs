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

        private static FieldInfo Field(System.Type type, string name) => Member(type, name, t => t.GetField(name, Any));

        private static PropertyInfo Property(System.Type type, string name) => Member(type, name, t => t.GetProperty(name, Any));

        private static T Member<T>(System.Type type, string name, System.Func<System.Type, T> find) where T : MemberInfo
        {
            for (System.Type declaring = type; declaring != null; declaring = declaring.BaseType)
            {
                if (find(declaring) is T member)
                {
                    return member;
                }
            }
            throw new System.MissingMemberException(type.Name, name);
        }
    }
}
