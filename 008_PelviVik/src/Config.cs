/*
 * Reads and writes a plugin's settings object through BSIPA's config runtime, reaching the
 * runtime's non-public config list and its Save method by reflection. The constructor picks the
 * runtime config whose name equals the assembly name of TPluginConfig, and Load and Save then act
 * on that config. The static helpers read or write a named member, treating a name with a
 * two-character component suffix as one part of a Vector3, Vector2 or Color. Get and Set find the
 * calling property getter or setter on the stack, take the id of its UIValue attribute, and pass
 * that id to those helpers to reach the matching member of the settings object.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using BeatSaberMarkupLanguage.Attributes;
using UnityEngine;
using IConfig = IPA.Config.Config;

namespace PelviVik
{
    /// <summary>
    /// class <c>Config</c>
    /// The class used to read and save settings via BSIPA's config system.
    /// While it can be used directly and perfectly functional this way, it is recommended to inherit and wrap it for more useful functions.
    /// </summary>
    public class Config<TPluginConfig>
    {
        /// <summary>
        /// Resolved by name at type initialization. The two static fields below are built from it,
        /// and C# runs field initializers in textual order, so this one must stay first.
        /// </summary>
        private static readonly Type configRuntimeType = Type.GetType("IPA.Config.ConfigRuntime,IPA.Loader");

        /// <summary>
        /// Reads the runtime's static non-public "configs" field once. The bag reference is kept
        /// rather than a snapshot of its contents.
        /// </summary>
        private static readonly ConcurrentBag<IConfig> configs = (ConcurrentBag<IConfig>)configRuntimeType.GetField("configs", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        /// <summary>
        /// Binds the runtime's static Save(IConfig) method into a delegate once, so Save below can
        /// call it without doing reflection on each call.
        /// </summary>
        private static readonly Action<IConfig> saveConfig = (Action<IConfig>)Delegate.CreateDelegate(typeof(Action<IConfig>), configRuntimeType, "Save");

        /// <summary>
        /// the raw instance of the <c>TPluginConfig</c> class, it includes all the config variables.
        /// </summary>
        private readonly TPluginConfig _pluginConfig;

        /// <summary>
        /// BSIPA's <c>IPA.Config.Config</c>, used to load, change and save.
        /// </summary>
        private readonly IConfig _config;

        /// <param name="pluginConfig">the raw <c>TPluginConfig</c> instance</param>
        public Config(TPluginConfig pluginConfig)
        {
            // Rejected because the settings object is the target of every Get, Set and Reset.
            if (pluginConfig == null) throw new ArgumentNullException();
            _pluginConfig = pluginConfig;
            var assemblyName = typeof(TPluginConfig).Assembly.GetName().Name;
            // Matches on the simple assembly name of the settings class and takes the first such
            // config. If no config has that name, _config is null.
            _config = configs.FirstOrDefault(o => o.Name == assemblyName);
        }

        // read the config from BSIPA's config store into the raw instance of the <c>TPluginConfig</c> class
        public void Load()
        {
            // Hands off to BSIPA's synchronous load of the matched config.
            _config.LoadSync();
        }

        // save the config in the raw <c>TPluginConfig</c> instance through BSIPA's config store
        public void Save()
        {
            // Calls the reflected runtime Save with the matched config.
            saveConfig(_config);
        }

        // reflects the value of property or field in the specified object (supports alpha, rgb and xyz)
        public static T GetProperty<T>(object obj, string propertyName)
        {
            // Any name ending in _x, _y or _z is taken as a vector component, even if a member
            // with that exact name exists. For example, "offset_y" strips to member "offset" and
            // then reads its field "y".
            if (propertyName.EndsWith("_x") || propertyName.EndsWith("_y") || propertyName.EndsWith("_z"))
            {
                // Strips the two-character suffix to find the whole property, and the type of that
                // property picks the vector branch.
                var property = obj.GetType().GetProperty(propertyName.Remove(propertyName.Length - 2, 2));
                if (property.PropertyType == typeof(Vector3))
                {
                    return Reflection.GetField<T>(Reflection.GetProperty<Vector3>(obj, propertyName.Remove(propertyName.Length - 2, 2)), propertyName.Substring(propertyName.Length - 1, 1));
                }
                if (property.PropertyType == typeof(Vector2))
                {
                    return Reflection.GetField<T>(Reflection.GetProperty<Vector2>(obj, propertyName.Remove(propertyName.Length - 2, 2)), propertyName.Substring(propertyName.Length - 1, 1));
                }
                // A component suffix on a property that is neither Vector3 nor Vector2 yields
                // default(T) without reading anything.
                return default(T);
            }

            // Colour suffixes are checked after the vector ones and without any type check, so the
            // stripped member is always read as a Color.
            if (propertyName.EndsWith("_r") || propertyName.EndsWith("_g") || propertyName.EndsWith("_b") || propertyName.EndsWith("_a"))
            {
                return Reflection.GetField<T>(Reflection.GetProperty<Color>(obj, propertyName.Remove(propertyName.Length - 2, 2)), propertyName.Substring(propertyName.Length - 1, 1));
            }

            // Names without a recognised suffix are read directly.
            return Reflection.GetProperty<T>(obj, propertyName);
        }

        // reflects the value of property or field in the specified object (supports alpha, rgb and xyz)
        public static T GetField<T>(object obj, string fieldName)
        {
            // Follows the same suffix rules as GetProperty, but both the whole member and its
            // component are fields.
            if (fieldName.EndsWith("_x") || fieldName.EndsWith("_y") || fieldName.EndsWith("_z"))
            {
                var field = obj.GetType().GetField(fieldName.Remove(fieldName.Length - 2, 2));
                if (field.FieldType == typeof(Vector3))
                {
                    return Reflection.GetField<T>(Reflection.GetField<Vector3>(obj, fieldName.Remove(fieldName.Length - 2, 2)), fieldName.Substring(fieldName.Length - 1, 1));
                }
                if (field.FieldType == typeof(Vector2))
                {
                    return Reflection.GetField<T>(Reflection.GetField<Vector2>(obj, fieldName.Remove(fieldName.Length - 2, 2)), fieldName.Substring(fieldName.Length - 1, 1));
                }
                return default(T);
            }

            if (fieldName.EndsWith("_r") || fieldName.EndsWith("_g") || fieldName.EndsWith("_b") || fieldName.EndsWith("_a"))
            {
                return Reflection.GetField<T>(Reflection.GetField<Color>(obj, fieldName.Remove(fieldName.Length - 2, 2)), fieldName.Substring(fieldName.Length - 1, 1));
            }

            return Reflection.GetField<T>(obj, fieldName);
        }

        // reflects the value of property or field of a static type (supports alpha, rgb and xyz)
        public static T GetStaticField<T>(Type type, string fieldName)
        {
            // Mirrors GetField for a static field. Values are read with GetValue(null) and cast to
            // the vector or Color type.
            if (fieldName.EndsWith("_x") || fieldName.EndsWith("_y") || fieldName.EndsWith("_z"))
            {
                var field = type.GetField(fieldName.Remove(fieldName.Length - 2, 2));
                if (field.FieldType == typeof(Vector3))
                {
                    return Reflection.GetField<T>((Vector3)type.GetField(fieldName.Remove(fieldName.Length - 2, 2)).GetValue(null), fieldName.Substring(fieldName.Length - 1, 1));
                }
                if (field.FieldType == typeof(Vector2))
                {
                    return Reflection.GetField<T>((Vector2)type.GetField(fieldName.Remove(fieldName.Length - 2, 2)).GetValue(null), fieldName.Substring(fieldName.Length - 1, 1));
                }
                return default(T);
            }

            if (fieldName.EndsWith("_r") || fieldName.EndsWith("_g") || fieldName.EndsWith("_b") || fieldName.EndsWith("_a"))
            {
                return Reflection.GetField<T>((Color)type.GetField(fieldName.Remove(fieldName.Length - 2, 2)).GetValue(null), fieldName.Substring(fieldName.Length - 1, 1));
            }

            // The cast unboxes, so for a value-type field T has to be the field's exact type.
            return (T)type.GetField(fieldName).GetValue(null);
        }

        // changes the value of property (supports alpha, rgb and xyz)
        public static void SetProperty<T>(object obj, string propertyName, T value)
        {
            // Vectors are structs, so a component is changed on a local copy and the whole vector
            // is written back. Changing only the value returned by the getter would not reach obj.
            if (propertyName.EndsWith("_x") || propertyName.EndsWith("_y") || propertyName.EndsWith("_z"))
            {
                var property = obj.GetType().GetProperty(propertyName.Remove(propertyName.Length - 2, 2));
                if (property.PropertyType == typeof(Vector3))
                {
                    Vector3 vector3 = Reflection.GetProperty<Vector3>(obj, propertyName.Remove(propertyName.Length - 2, 2));
                    Reflection.SetField<Vector3, T>(ref vector3, propertyName.Substring(propertyName.Length - 1, 1), value);
                    Reflection.SetProperty<object, Vector3>(obj, propertyName.Remove(propertyName.Length - 2, 2), vector3);
                    return;
                }
                if (property.PropertyType == typeof(Vector2))
                {
                    Vector2 vector2 = Reflection.GetProperty<Vector2>(obj, propertyName.Remove(propertyName.Length - 2, 2));
                    Reflection.SetField<Vector2, T>(ref vector2, propertyName.Substring(propertyName.Length - 1, 1), value);
                    Reflection.SetProperty<object, Vector2>(obj, propertyName.Remove(propertyName.Length - 2, 2), vector2);
                }
                // For a property that is neither Vector3 nor Vector2, the call returns without
                // writing anything.
                return;
            }

            if (propertyName.EndsWith("_r") || propertyName.EndsWith("_g") || propertyName.EndsWith("_b") || propertyName.EndsWith("_a"))
            {
                // Boxing first lets FieldInfo.SetValue change the Color inside the box, whereas
                // calling it on an unboxed struct would change only a temporary copy. For example,
                // "tint_a" sets field "a" on the boxed copy of "tint".
                object boxedColor = Reflection.GetProperty<Color>(obj, propertyName.Remove(propertyName.Length - 2, 2));
                typeof(Color).GetField(propertyName.Substring(propertyName.Length - 1, 1)).SetValue(boxedColor, value);
                // Unboxes the changed copy so it can be written back to the property as a whole.
                var color = (Color)boxedColor;
                Reflection.SetProperty<object, Color>(obj, propertyName.Remove(propertyName.Length - 2, 2), color);
                return;
            }

            Reflection.SetProperty<object, T>(obj, propertyName, value);
        }

        // changes the value of field (supports alpha, rgb and xyz)
        public static void SetField<T>(object obj, string fieldName, T value)
        {
            // Does the same read-modify-write of the whole vector as SetProperty, using fields in
            // place of properties.
            if (fieldName.EndsWith("_x") || fieldName.EndsWith("_y") || fieldName.EndsWith("_z"))
            {
                var field = obj.GetType().GetField(fieldName.Remove(fieldName.Length - 2, 2));
                if (field.FieldType == typeof(Vector3))
                {
                    Vector3 vector3 = Reflection.GetField<Vector3>(obj, fieldName.Remove(fieldName.Length - 2, 2));
                    Reflection.SetField<Vector3, T>(ref vector3, fieldName.Substring(fieldName.Length - 1, 1), value);
                    Reflection.SetField<object, Vector3>(obj, fieldName.Remove(fieldName.Length - 2, 2), vector3);
                    return;
                }
                if (field.FieldType == typeof(Vector2))
                {
                    Vector2 vector2 = Reflection.GetField<Vector2>(obj, fieldName.Remove(fieldName.Length - 2, 2));
                    Reflection.SetField<Vector2, T>(ref vector2, fieldName.Substring(fieldName.Length - 1, 1), value);
                    Reflection.SetField<object, Vector2>(obj, fieldName.Remove(fieldName.Length - 2, 2), vector2);
                }
                return;
            }

            if (fieldName.EndsWith("_r") || fieldName.EndsWith("_g") || fieldName.EndsWith("_b") || fieldName.EndsWith("_a"))
            {
                // Boxed for the same reason as in SetProperty, before its field is set and the
                // Color is written back.
                object boxedColor = Reflection.GetField<Color>(obj, fieldName.Remove(fieldName.Length - 2, 2));
                typeof(Color).GetField(fieldName.Substring(fieldName.Length - 1, 1)).SetValue(boxedColor, value);
                var color = (Color)boxedColor;
                Reflection.SetField<object, Color>(obj, fieldName.Remove(fieldName.Length - 2, 2), color);
                return;
            }

            Reflection.SetField<object, T>(obj, fieldName, value);
        }

        // Reads the value of the backed property and returns it
        public T Get<T>()
        {
            // Frame 0 is Get and frame 1 is its direct caller, so the method checked is two calls
            // up. A property getter must therefore reach Get through exactly one intermediate
            // call.
            var callingMethod = new System.Diagnostics.StackFrame(2).GetMethod();
            var name = callingMethod.Name;
            if (!name.StartsWith("get_"))
            {
                throw new System.ArgumentException($"Getter '{name}' not starts with 'get_'");
            }
            // Drops the "get_" prefix, so for example get_Volume becomes Volume, and the property
            // is then looked up on the getter's reflected type.
            name = name.Remove(0, 4);
            var prop = callingMethod.ReflectedType.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            if (prop is null)
            {
                throw new System.ArgumentException($"Property '{name}' not found");
            }
            // Only the first UIValue attribute is used. Its id names the settings member, which
            // may differ from the property name and may carry a component suffix.
            var attribs = System.Attribute.GetCustomAttributes(prop, typeof(UIValue)) as UIValue[];
            if (attribs == null || attribs.Length == 0)
            {
                throw new System.ArgumentException($"Attribute '{name}' not found");
            }
            var id = attribs[0].id;

            // Reads from the settings object held by this instance, not from the type that
            // declares the property.
            return GetProperty<T>(_pluginConfig, id);
        }

        // Changes the value of the backed property
        public void Set<T>(T value)
        {
            // Uses the same frame depth as Get, so a setter must also reach Set through exactly
            // one intermediate call.
            var callingMethod = new System.Diagnostics.StackFrame(2).GetMethod();
            var name = callingMethod.Name;
            if (!name.StartsWith("set_"))
            {
                throw new System.ArgumentException($"Setter '{name}' not starts with 'set_'");
            }
            name = name.Remove(0, 4);
            var prop = callingMethod.ReflectedType.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            if (prop is null)
            {
                throw new System.ArgumentException($"Property '{name}' not found");
            }
            var attribs = System.Attribute.GetCustomAttributes(prop, typeof(UIValue)) as UIValue[];
            if (attribs is null || attribs.Length == 0)
            {
                throw new System.ArgumentException($"Attribute '{name}' not found");
            }
            var id = attribs[0].id;
            // Writes through SetProperty, so the id must name a property on the settings object,
            // and any component suffix is handled there.
            SetProperty<T>(_pluginConfig, id, value);
        }

        public void Reset<TPluginConfigDefaultsType>()
        {
            // Takes each public field of the defaults type, reads it as static through
            // GetValue(null), and assigns it to the settings property of the same name.
            var type = _pluginConfig.GetType();
            var fields = typeof(TPluginConfigDefaultsType).GetFields();
            for (int i = 0; i < fields.Length; i++)
            {
                var field = fields[i];
                type.GetProperty(field.Name).SetValue(_pluginConfig, field.GetValue(null));
            }
        }
    }
}
