using System;
using System.Reflection;
using UnityEngine;

namespace PelviVik;

/// <summary>
/// Members are looked up by name at run time, so a renamed or missing member fails only when
/// called.
/// </summary>
public static class Reflection
{
	#region Field

	/// <summary>
	/// Sets the value of a <see cref="FieldInfo"/> named <paramref name="fieldName"/> in <paramref name="obj"/>.
	/// Uses the optimal method to do so.
	/// </summary>
	/// <param name="obj">Object that contains <paramref name="fieldName"/>.</param>
	/// <param name="fieldName">A <see cref="FieldInfo"/> in <paramref name="obj"/>.</param>
	/// <param name="value">The value of the field to set.</param>
	public static void SetField<T, U>(this T obj, string fieldName, U value) where T : class
	{
		// Passed by reference so the accessor can write through to the caller's variable.
		FieldAccessor<T, U>.Set(ref obj, fieldName, value);
	}

	/// <summary>
	/// For structs the receiver is passed by ref so the write lands in the caller's value, not in a
	/// copy.
	/// </summary>
	public static void SetField<T, U>(this ref T obj, string fieldName, U value) where T : struct
	{
		FieldAccessor<T, U>.Set(ref obj, fieldName, value);
	}

	/// <summary>
	/// The receiver is typed as object, so a struct passed here is boxed and only the box is read.
	/// </summary>
	public static T GetField<T>(this object obj, string fieldName) => FieldAccessor<object, T>.Get(ref obj, fieldName);

	#endregion

	#region Property

	/// <summary>
	/// Sets the value of a <see cref="PropertyInfo"/> named <paramref name="propertyName"/> in <paramref name="obj"/>.
	/// Uses the optimal method to do so.
	/// </summary>
	/// <param name="obj">Object that contains <paramref name="propertyName"/>.</param>
	/// <param name="propertyName">A <see cref="PropertyInfo"/> in <paramref name="obj"/>.</param>
	/// <param name="value">The value of the property to set.</param>
	public static void SetProperty<T, U>(this T obj, string propertyName, U value)
	{
		PropertyAccessor<T, U>.Set(ref obj, propertyName, value);
	}

	/// <summary>
	/// Like GetField, this resolves the property on the object type, with T as the expected value
	/// type.
	/// </summary>
	public static T GetProperty<T>(this object obj, string propertyName) => PropertyAccessor<object, T>.Get(ref obj, propertyName);

	#endregion

	#region Method

	/// <summary>
	/// The delegate type must match the target method's parameter and return types, or delegate
	/// creation fails.
	/// </summary>
	public static U InvokeMethod<U>(this object obj, string methodName)
		=> MethodAccessor<Func<U>>.GetDelegate(obj, methodName)();

	public static U InvokeMethod<T, U>(this object obj, string methodName, T arg)
		=> MethodAccessor<Func<T, U>>.GetDelegate(obj, methodName)(arg);

	public static U InvokeMethod<T1, T2, U>(this object obj, string methodName, T1 arg1, T2 arg2)
		=> MethodAccessor<Func<T1, T2, U>>.GetDelegate(obj, methodName)(arg1, arg2);

	public static U InvokeMethod<T1, T2, T3, U>(this object obj, string methodName, T1 arg1, T2 arg2, T3 arg3)
		=> MethodAccessor<Func<T1, T2, T3, U>>.GetDelegate(obj, methodName)(arg1, arg2, arg3);

	public static U InvokeMethod<T1, T2, T3, T4, U>(this object obj, string methodName, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
		=> MethodAccessor<Func<T1, T2, T3, T4, U>>.GetDelegate(obj, methodName)(arg1, arg2, arg3, arg4);

	/// <summary>
	/// The Action overloads are for methods that return void; the Func overloads above need a
	/// return value.
	/// </summary>
	public static void InvokeMethod(this object obj, string methodName)
		=> MethodAccessor<Action>.GetDelegate(obj, methodName)();

	public static void InvokeMethod<T>(this object obj, string methodName, T arg)
		=> MethodAccessor<Action<T>>.GetDelegate(obj, methodName)(arg);

	public static void InvokeMethod<T1, T2>(this object obj, string methodName, T1 arg1, T2 arg2)
		=> MethodAccessor<Action<T1, T2>>.GetDelegate(obj, methodName)(arg1, arg2);

	public static void InvokeMethod<T1, T2, T3>(this object obj, string methodName, T1 arg1, T2 arg2, T3 arg3)
		=> MethodAccessor<Action<T1, T2, T3>>.GetDelegate(obj, methodName)(arg1, arg2, arg3);

	public static void InvokeMethod<T1, T2, T3, T4>(this object obj, string methodName, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
		=> MethodAccessor<Action<T1, T2, T3, T4>>.GetDelegate(obj, methodName)(arg1, arg2, arg3, arg4);

	#endregion

	/// <summary>
	/// Copies the component <paramref name="original"/> into <paramref name="destination"/> as type <paramref name="overridingType"/>.
	/// May also copy the fields of the <paramref name="destination"/> component as type <paramref name="originalTypeOverride"/> (default will be the type of <paramref name="original"/>.)
	/// </summary>
	public static Component CopyComponent(this Component original, Type overridingType, GameObject destination, Type originalTypeOverride = null)
	{
		// The new component is added first, so the destination holds it even if a later field copy
		// throws.
		Component copy = destination.AddComponent(overridingType);
		Type originalType = originalTypeOverride ?? original.GetType();
		// Walks up the type chain so private fields declared in base classes are copied too; it
		// stops at MonoBehaviour or any Unity base type above it and skips Unity's own base fields.
		while (originalType is not null && !originalType.IsAssignableFrom(typeof(MonoBehaviour)))
		{
			// Each call copies only the fields declared or visible on that level.
			InternalCopyComponent(originalType, original, copy);
			originalType = originalType.BaseType;
		}
		return copy;
	}
	/// <summary>
	/// Copies the component <paramref name="original"/> into <paramref name="destination"/> as type <typeparamref name="T"/>.
	/// May also copy the fields of the <paramref name="destination"/> component as type <paramref name="originalTypeOverride"/> (default will be the type of <paramref name="original"/>.)
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public static T CopyComponent<T>(this Component original, GameObject destination, Type originalTypeOverride = null) where T : Component
	{
		T copy = destination.AddComponent<T>();
		Type originalType = originalTypeOverride ?? original.GetType();
		// Same walk as the non-generic overload; the fields are written into a component of type
		// T.
		while (originalType is not null && !originalType.IsAssignableFrom(typeof(MonoBehaviour)))
		{
			InternalCopyComponent(originalType, original, copy);
			originalType = originalType.BaseType;
		}
		return copy;
	}
	/// <summary>
	/// Gives the compiler's hidden field name for an auto-property, e.g. "Speed" becomes
	/// "&lt;Speed&gt;k__BackingField".
	/// </summary>
	public static string ToCompilerGeneratedBackingField(string propertyName)
		=> "<" + propertyName + ">k__BackingField";

	private static void InternalCopyComponent(Type type, Component original, Component copy)
	{
		FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		for (int i = 0; i < fields.Length; i++)
		{
			FieldInfo field = fields[i];
			// Copies by assignment, so reference type fields end up shared between original and
			// copy.
			field.SetValue(copy, field.GetValue(original));
		}
	}
}
