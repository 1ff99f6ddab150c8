using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace PelviVik;

/// <summary>
/// Finds a member by name on a type or its base types, public or not, through Harmony's lookup. With T = object
/// the accessors below look on the object's runtime type.
/// </summary>
internal static class Members
{
	internal static FieldInfo Field(Type type, string name) => AccessTools.Field(type, name) ?? throw new MissingFieldException(type.FullName, name);

	internal static PropertyInfo Property(Type type, string name) => AccessTools.Property(type, name) ?? throw new MissingMemberException(type.FullName, name);

	internal static MethodInfo Method(Type type, string name, Type[] parameterTypes) => AccessTools.Method(type, name, parameterTypes) ?? throw new MissingMethodException(type.FullName, name);
}

public static class FieldAccessor<T, U>
{
	public delegate ref U Accessor(ref T obj);

	public static Accessor GetAccessor(string fieldName) => GetAccessor(typeof(T), fieldName);

	/// <summary>
	/// A reference to the field, so that a caller can read it and write through it.
	/// </summary>
	public static Accessor GetAccessor(Type type, string fieldName)
	{
		FieldInfo field = Members.Field(type, fieldName);
		DynamicMethod method = new DynamicMethod("ref_" + fieldName, typeof(U).MakeByRefType(), new[] { typeof(T).MakeByRefType() }, typeof(Members).Module, true);
		ILGenerator il = method.GetILGenerator();
		il.Emit(OpCodes.Ldarg_0);
		if (!typeof(T).IsValueType)
		{
			il.Emit(OpCodes.Ldind_Ref);
			il.Emit(OpCodes.Castclass, field.DeclaringType);
		}
		il.Emit(OpCodes.Ldflda, field);
		il.Emit(OpCodes.Ret);
		return (Accessor)method.CreateDelegate(typeof(Accessor));
	}

	public static U Get(ref T obj, string fieldName) => (U)Members.Field(obj.GetType(), fieldName).GetValue(obj);

	public static void Set(ref T obj, string fieldName, U value)
	{
		// A struct is boxed, written and copied back, so the write lands in the caller's value.
		object boxed = obj;
		Members.Field(boxed.GetType(), fieldName).SetValue(boxed, value);
		obj = (T)boxed;
	}
}

public static class PropertyAccessor<T, U>
{
	public delegate U Getter(ref T obj);

	public static Getter GetGetter(string propertyName) => GetGetter(typeof(T), propertyName);

	public static Getter GetGetter(Type type, string propertyName)
	{
		PropertyInfo property = Members.Property(type, propertyName);
		return (ref T obj) => (U)property.GetValue(obj);
	}

	public static U Get(ref T obj, string propertyName) => (U)Members.Property(obj.GetType(), propertyName).GetValue(obj);

	public static void Set(ref T obj, string propertyName, U value)
	{
		object boxed = obj;
		Members.Property(boxed.GetType(), propertyName).SetValue(boxed, value);
		obj = (T)boxed;
	}
}

public static class MethodAccessor<TDelegate> where TDelegate : Delegate
{
	/// <summary>
	/// The instance method whose parameters match the delegate's, bound to the instance.
	/// </summary>
	public static TDelegate GetDelegate(object instance, string methodName)
	{
		Type[] parameterTypes = typeof(TDelegate).GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).ToArray();
		return (TDelegate)Members.Method(instance.GetType(), methodName, parameterTypes).CreateDelegate(typeof(TDelegate), instance);
	}
}
