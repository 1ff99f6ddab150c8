/*
 * Reads and writes plugin settings by member name through reflection and saves them through the
 * loader's config runtime. Names ending in "_x", "_y" or "_z" reach one component of a Vector3
 * property or field, with the suffix removed to find the parent member. Get and Set are meant to
 * be the whole body of a property accessor: they read the caller's stack frame, find that
 * property's UIValue id, and use the id as the member name on PluginConfig.instance. Reset copies
 * every value from PluginConfig.Defaults back into the config and then refreshes the settings
 * view.
 */
using IPA.Config;
using System.Reflection;
using BeatSaberMarkupLanguage.Attributes;
using System;
using IPA.Utilities;
using System.Diagnostics;
using UnityEngine;

internal static class ConfigAccessor
{
    /// <summary>
    /// Looked up by assembly-qualified name, so the save entry point is found at runtime rather
    /// than bound at compile time.
    /// </summary>
    private static readonly Type configRuntimeType = Type.GetType("IPA.Config.ConfigRuntime,IPA.Loader");

    private static readonly MethodInfo save = configRuntimeType.GetMethod(
        "Save",
        BindingFlags.Public | BindingFlags.Static
    );

    /// <summary>
    /// Passes the config as the only argument to the public static Save found above.
    /// </summary>
    internal static void SaveConfig(Config val)
    {
        ConfigAccessor.save.Invoke(null, new object[] { val });
    }

    /// <summary>
    /// Example: "offset_y" reads property "offset" as a Vector3 and returns its field "y"; any
    /// other name is read as a property of obj directly.
    /// </summary>
    internal static T GetMember<T, TObj>(TObj obj, string prop)
    {
        if (
            prop.EndsWith("_x", StringComparison.Ordinal)
            || prop.EndsWith("_y", StringComparison.Ordinal)
            || prop.EndsWith("_z", StringComparison.Ordinal)
        )
        {
            var parentProp = prop.Remove(prop.Length - 2, 2);

            return ReflectionUtil.GetField<T, Vector3>(
                ReflectionUtil.GetProperty<Vector3, TObj>(obj, parentProp),
                prop.Substring(prop.Length - 1, 1)
            );
        }
        else
        {
            return ReflectionUtil.GetProperty<T, TObj>(obj, prop);
        }
    }

    /// <summary>
    /// Vector3 is a struct, so a component cannot be changed in place through the property.
    /// </summary>
    internal static void SetMember<TObj, T>(TObj obj, string prop, T val)
    {
        if (
            prop.EndsWith("_x", StringComparison.Ordinal)
            || prop.EndsWith("_y", StringComparison.Ordinal)
            || prop.EndsWith("_z", StringComparison.Ordinal)
        )
        {
            FieldInfo fieldInfo = typeof(Vector3).GetField(prop.Substring(prop.Length - 1, 1));

            var parentProp = prop.Remove(prop.Length - 2, 2);

            // Boxing into object lets FieldInfo.SetValue change this copy; on an unboxed local the
            // change would land on a temporary and be lost.
            object vector = ReflectionUtil.GetProperty<Vector3, TObj>(obj, parentProp);

            fieldInfo.SetValue(vector, val);

            // Writing the whole vector back is what makes the component change reach obj.
            ReflectionUtil.SetProperty<TObj, Vector3>(obj, parentProp, (Vector3)vector);
        }
        else
        {
            ReflectionUtil.SetProperty<TObj, T>(obj, prop, val);
        }
    }

    /// <summary>
    /// Same suffix handling as GetMember, but both the parent and plain names are resolved as
    /// fields, not properties.
    /// </summary>
    internal static T GetFieldMember<T, TObj>(TObj obj, string prop)
    {
        if (
            prop.EndsWith("_x", StringComparison.Ordinal)
            || prop.EndsWith("_y", StringComparison.Ordinal)
            || prop.EndsWith("_z", StringComparison.Ordinal)
        )
        {
            var parentProp = prop.Remove(prop.Length - 2, 2);

            return ReflectionUtil.GetField<T, Vector3>(
                ReflectionUtil.GetField<Vector3, TObj>(obj, parentProp),
                prop.Substring(prop.Length - 1, 1)
            );
        }
        else
        {
            return ReflectionUtil.GetField<T, TObj>(obj, prop);
        }
    }

    /// <summary>
    /// Field counterpart of SetMember, using the same box, change, and write-back steps for a
    /// Vector3 component.
    /// </summary>
    internal static void SetFieldMember<TObj, T>(TObj obj, string prop, T val)
    {
        if (
            prop.EndsWith("_x", StringComparison.Ordinal)
            || prop.EndsWith("_y", StringComparison.Ordinal)
            || prop.EndsWith("_z", StringComparison.Ordinal)
        )
        {
            FieldInfo fieldInfo = typeof(Vector3).GetField(prop.Substring(prop.Length - 1, 1));

            var parentProp = prop.Remove(prop.Length - 2, 2);

            object vector = ReflectionUtil.GetField<Vector3, TObj>(obj, parentProp);

            fieldInfo.SetValue(vector, val);

            ReflectionUtil.SetField<TObj, Vector3>(obj, parentProp, (Vector3)vector);
        }
        else
        {
            ReflectionUtil.SetField<TObj, T>(obj, prop, val);
        }
    }

    internal static T Get<T>()
    {
        // Frame 1 is the immediate caller, so this must be called directly from the property
        // getter; calling it through a helper would inspect the helper's name.
        StackFrame callStack = new StackFrame(1, false);
        MethodBase method = callStack.GetMethod();

        string propName = method.Name;
        if (!propName.StartsWith("get_"))
            throw new ArgumentException($"'{propName}' getter not starts with 'get_'");

        // Drops the four-character "get_" prefix, turning "get_Speed" into "Speed".
        propName = propName.Remove(0, 4);
        PropertyInfo property = method.ReflectedType.GetProperty(
            propName,
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static
        );
        if (property == null)
            throw new ArgumentException($"'{propName}' property not found");

        UIValue[] attrs = Attribute.GetCustomAttributes(property, typeof(UIValue)) as UIValue[];
        if (attrs == null || attrs.Length == 0)
            throw new ArgumentException($"'{propName}' attribute not found");

        // Only the first UIValue is used, and its id, not the C# property name, selects the config
        // member.
        string attrName = attrs[0].id;

        return GetMember<T, FensaVio.PluginConfig>(FensaVio.PluginConfig.instance, attrName);
    }

    /// <summary>
    /// Mirror of Get. It has to be called directly from a setter, and it writes to the
    /// member named by the setter property's UIValue id.
    /// </summary>
    internal static void Set<T>(T value)
    {
        StackFrame callStack = new StackFrame(1, false);
        MethodBase method = callStack.GetMethod();

        string propName = method.Name;
        if (!propName.StartsWith("set_"))
            throw new ArgumentException($"'{propName}' setter not starts with 'set_'");

        propName = propName.Remove(0, 4);
        PropertyInfo property = method.ReflectedType.GetProperty(
            propName,
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static
        );
        if (property == null)
            throw new ArgumentException($"'{propName}' property not found");

        UIValue[] attrs = Attribute.GetCustomAttributes(property, typeof(UIValue)) as UIValue[];
        if (attrs == null || attrs.Length == 0)
            throw new ArgumentException($"'{propName}' attribute not found");

        string attrName = attrs[0].id;

        // The id goes through SetMember, so ids ending in "_x", "_y" or "_z" update one Vector3
        // component.
        SetMember<FensaVio.PluginConfig, T>(FensaVio.PluginConfig.instance, attrName, value);
    }

    internal static void Reset()
    {
        // The caller must itself carry a UIAction attribute, or the check below throws before
        // anything is reset.
        StackFrame callStack = new StackFrame(1, false);
        MethodBase method = callStack.GetMethod();

        string name = method.Name;
        MethodInfo info = method.ReflectedType.GetMethod(
            name,
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static
        );
        if (info == null)
            throw new ArgumentException($"'{name}' method not found");

        UIAction[] attrs = Attribute.GetCustomAttributes(info, typeof(UIAction)) as UIAction[];
        if (attrs == null || attrs.Length == 0)
            throw new ArgumentException($"'{name}' attribute not found");

        // Each public field of Defaults is read as a static and written to the PluginConfig
        // property of the same name, so every default needs a matching public property.
        foreach (var field in typeof(FensaVio.PluginConfig.Defaults).GetFields())
            typeof(FensaVio.PluginConfig)
                .GetProperty(field.Name)
                .SetValue(
                    FensaVio.PluginConfig.instance,
                    field.GetValue(null)
                );
        // Refreshes the view only when one exists, so resetting with no settings screen open just
        // changes the values.
        FensaVio.SettingViewController.instance?.UpdateView(0f);
    }

    /// <summary>
    /// Example: "" or blanks give "(Desktop)"; " desktop3 " and "Desktop3" give "(Desktop3)";
    /// "desktop" alone fails to parse and is returned unchanged, as is any other text.
    /// </summary>
    internal static string FormatDesktopName(string text)
    {
        string trimmed = text.Trim();
        if (trimmed.Trim() == string.Empty)
        {
            return "(Desktop)";
        }

        if (trimmed.StartsWith("desktop", StringComparison.OrdinalIgnoreCase) && int.TryParse(trimmed.Remove(0, 7), out int res))
        {
            return $"(Desktop{res})";
        }

        return text;
    }
}
