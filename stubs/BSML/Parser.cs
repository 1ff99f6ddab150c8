// Stand-in for the UI library's (BSML) parser, plain: reads a view's markup, creates a GameObject with its
// control for each tag, and binds the host's [UIValue], [UIAction], [UIComponent], [UIObject] and [UIParams]
// members by id; markup that names an id the host lacks is an error. A setting reads its value from the host
// and writes it back when changed (at once with apply-on-change, else on the "apply" event); the "cancel"
// event reads the values again. Each control stays reachable by its id, value or action name (Find, the
// stand-in's own), so that a test sets its value or clicks it as a player would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.Parser;
using BeatSaberMarkupLanguage.Tags;
using BeatSaberMarkupLanguage.TypeHandlers;
using BeatSaberMarkupLanguage.Util;
using HMUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BeatSaberMarkupLanguage
{
    public class BSMLParser : Util.PersistentSingleton<BSMLParser>
    {
        private const BindingFlags AllMembers = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly List<BSMLParserParams> _parsed = new List<BSMLParserParams>();
        private readonly Dictionary<string, BSMLTag> _tags = new Dictionary<string, BSMLTag>();
        private readonly List<TypeHandler> _typeHandlers = new List<TypeHandler>();

        public class ComponentTypeWithData
        {
            public TypeHandler typeHandler;
            public Component component;
            public Dictionary<string, string> data;
        }

        public void RegisterTag(BSMLTag tag)
        {
            foreach (string alias in tag.Aliases)
            {
                _tags[alias] = tag;
            }
        }

        public void RegisterTypeHandler(TypeHandler typeHandler) => _typeHandlers.Add(typeHandler);

        public BSMLParserParams Parse(string content, GameObject parent, object host = null)
        {
            XElement root = XElement.Parse("<bsml>" + content.Substring(content.StartsWith("<?xml") ? content.IndexOf("?>") + 2 : 0) + "</bsml>");
            BSMLParserParams parserParams = new BSMLParserParams(host);
            foreach (Type type in HostTypes(host))
            {
                foreach (MemberInfo member in type.GetMembers(AllMembers | BindingFlags.DeclaredOnly))
                {
                    if (member.GetCustomAttribute<UIValue>() is UIValue value)
                    {
                        parserParams.values[value.id] = new BSMLValue(host, member);
                    }
                    if (member is MethodInfo method && method.GetCustomAttribute<UIAction>() is UIAction action)
                    {
                        parserParams.actions[action.id] = new BSMLAction(host, method);
                    }
                }
            }
            foreach (XElement element in root.Elements())
            {
                Build(element, parent.transform, parserParams);
            }
            foreach (TabSelector selector in parent.GetComponentsInChildren<TabSelector>(true))
            {
                selector.Setup(parent.GetComponentsInChildren<Tab>(true));
            }
            Inject(host, parserParams);
            _parsed.Add(parserParams);
            return parserParams;
        }

        /// <summary>The stand-in's own: a live control of the screens parsed, the newest first, by id, value or action name.</summary>
        public static T Find<T>(string key) where T : Component
        {
            for (int i = _parsed.Count - 1; i >= 0; i--)
            {
                T found = _parsed[i].Find<T>(key);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static IEnumerable<Type> HostTypes(object host)
        {
            for (Type type = host?.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                yield return type;
            }
        }

        private void Build(XElement element, Transform parent, BSMLParserParams parserParams)
        {
            string tagName = element.Name.LocalName;
            Dictionary<string, string> attributes = element.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value);
            GameObject go;
            if (_tags.TryGetValue(tagName, out BSMLTag tag))
            {
                go = tag.CreateObject(parent);
            }
            else
            {
                go = new GameObject(tagName);
                go.transform.SetParent(parent, false);
                BuiltIn.Create(tagName, go);
            }
            foreach (string key in new[] { "id", "value", "on-click" }.Where(attributes.ContainsKey))
            {
                parserParams.Add(attributes[key], go);
            }
            if (attributes.TryGetValue("id", out string id))
            {
                parserParams.objectsById[id] = go;
            }
            BuiltIn.Bind(go, attributes, parserParams);
            foreach (TypeHandler handler in _typeHandlers)
            {
                Type handled = handler.GetType().GetCustomAttribute<ComponentHandler>()?.type;
                Component component = handled == null ? null : go.GetComponent(handled);
                if (component != null)
                {
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, string[]> prop in handler.Props)
                    {
                        string alias = prop.Value.FirstOrDefault(attributes.ContainsKey);
                        if (alias != null)
                        {
                            data[prop.Key] = parserParams.Resolve(attributes[alias]);
                        }
                    }
                    handler.HandleType(new ComponentTypeWithData { typeHandler = handler, component = component, data = data }, parserParams);
                }
            }
            if (go.GetComponent<GenericSetting>() is GenericSetting setting)
            {
                BuiltIn.BindSetting(setting, attributes, parserParams);
            }
            Transform childParent = go.GetComponent<ModalView>()?.transform ?? go.transform;
            foreach (XElement child in element.Elements())
            {
                Build(child, childParent, parserParams);
            }
        }

        private static void Inject(object host, BSMLParserParams parserParams)
        {
            foreach (Type type in HostTypes(host))
            {
                foreach (FieldInfo field in type.GetFields(AllMembers | BindingFlags.DeclaredOnly))
                {
                    object value = null;
                    if (field.GetCustomAttribute<UIParams>() != null)
                    {
                        value = parserParams;
                    }
                    else if (field.GetCustomAttribute<UIComponent>() is UIComponent component && parserParams.objectsById.TryGetValue(component.id, out GameObject go))
                    {
                        value = ComponentOf(go, field.FieldType);
                    }
                    else if (field.GetCustomAttribute<UIObject>() is UIObject uiObject && parserParams.objectsById.TryGetValue(uiObject.id, out GameObject obj))
                    {
                        value = obj;
                    }
                    if (value != null)
                    {
                        field.SetValue(field.IsStatic ? null : host, value);
                    }
                }
            }
        }

        private static object ComponentOf(GameObject go, Type type)
        {
            if (type == typeof(GameObject))
            {
                return go;
            }
            return go.GetComponent(type)
                ?? go.GetComponent<ExternalComponents>()?.components.FirstOrDefault(type.IsInstanceOfType)
                ?? go.GetComponentsInChildren<Component>(true).FirstOrDefault(type.IsInstanceOfType);
        }
    }

    /// <summary>The tags the library knows and what each binds.</summary>
    internal static class BuiltIn
    {
        internal static void Create(string tagName, GameObject go)
        {
            switch (tagName)
            {
                case "toggle-setting":
                case "checkbox-setting":
                case "bool-setting":
                    go.AddComponent<ToggleSetting>();
                    break;
                case "slider-setting":
                    go.AddComponent<SliderSetting>();
                    break;
                case "increment-setting":
                    go.AddComponent<IncrementSetting>();
                    break;
                case "list-setting":
                    go.AddComponent<ListSetting>();
                    break;
                case "dropdown-list-setting":
                    go.AddComponent<DropDownListSetting>();
                    break;
                case "string-setting":
                    go.AddComponent<StringSetting>();
                    break;
                case "button":
                case "action-button":
                case "primary-button":
                case "page-button":
                case "clickable-text":
                case "clickable-image":
                    go.AddComponent<Button>();
                    go.AddComponent<CurvedTextMeshPro>();
                    break;
                case "text":
                case "label":
                case "text-page":
                    go.AddComponent<CurvedTextMeshPro>();
                    break;
                case "image":
                    go.AddComponent<ImageView>();
                    break;
                case "modal":
                    go.AddComponent<ModalView>();
                    break;
                case "tab":
                    go.AddComponent<Tab>();
                    break;
                case "tab-selector":
                    go.AddComponent<TabSelector>();
                    break;
            }
        }

        internal static void Bind(GameObject go, Dictionary<string, string> attributes, BSMLParserParams parserParams)
        {
            if (attributes.TryGetValue("text", out string text) && go.GetComponent<TMP_Text>() is TMP_Text label)
            {
                label.text = parserParams.Resolve(text);
            }
            if (attributes.TryGetValue("tab-name", out string tabName) && go.GetComponent<Tab>() is Tab tab)
            {
                tab.TabName = parserParams.Resolve(tabName);
                tab.Tags = attributes.TryGetValue("tags", out string tags) ? tags : null;
            }
            if (attributes.TryGetValue("tab-tag", out string tabTag) && go.GetComponent<TabSelector>() is TabSelector selector)
            {
                selector.tabTag = tabTag;
            }
            if (go.GetComponent<Button>() is Button button)
            {
                if (attributes.TryGetValue("on-click", out string onClick))
                {
                    BSMLAction action = parserParams.Action(onClick);
                    button.onClick.AddListener(() => action.Invoke());
                }
                if (attributes.TryGetValue("click-event", out string clickEvent))
                {
                    button.onClick.AddListener(() => parserParams.EmitEvent(clickEvent));
                }
                if (attributes.TryGetValue("interactable", out string interactable))
                {
                    button.interactable = bool.Parse(parserParams.Resolve(interactable));
                }
            }
            if (go.GetComponent<ModalView>() is ModalView modal)
            {
                go.SetActive(false);
                if (attributes.TryGetValue("show-event", out string showEvent))
                {
                    parserParams.AddEvent(showEvent, () => modal.Show(true));
                }
                if (attributes.TryGetValue("hide-event", out string hideEvent))
                {
                    parserParams.AddEvent(hideEvent, () => modal.Hide(true));
                }
            }
            if (attributes.TryGetValue("active", out string active))
            {
                go.SetActive(bool.Parse(parserParams.Resolve(active)));
            }
        }

        internal static void BindSetting(GenericSetting setting, Dictionary<string, string> attributes, BSMLParserParams parserParams)
        {
            if (attributes.TryGetValue("value", out string value))
            {
                setting.associatedValue = parserParams.Value(value);
            }
            if (attributes.TryGetValue("on-change", out string onChange))
            {
                setting.onChange = parserParams.Action(onChange);
            }
            if (attributes.TryGetValue("formatter", out string formatter))
            {
                setting.formatter = parserParams.Action(formatter);
            }
            if (attributes.TryGetValue("text", out string text))
            {
                setting.Text = parserParams.Resolve(text);
            }
            setting.updateOnChange = attributes.TryGetValue("apply-on-change", out string apply) && bool.Parse(apply);
            if (setting is ListSetting list && (attributes.TryGetValue("options", out string options) || attributes.TryGetValue("choices", out options)))
            {
                list.values = ((IEnumerable)parserParams.Value(options).GetValue()).Cast<object>().ToList();
            }
            if (setting is IncrementSetting increment)
            {
                increment.minValue = Float(attributes, "min", float.MinValue);
                increment.maxValue = Float(attributes, "max", float.MaxValue);
                increment.increments = Float(attributes, "increment", 1f);
                increment.isInt = attributes.TryGetValue("integer-only", out string isInt) && bool.Parse(isInt);
            }
            if (setting is SliderSetting slider)
            {
                slider.minValue = Float(attributes, "min", 0f);
                slider.maxValue = Float(attributes, "max", 1f);
                slider.increments = Float(attributes, "increment", 0.1f);
                slider.isInt = attributes.TryGetValue("integer-only", out string isInt) && bool.Parse(isInt);
            }
            parserParams.AddEvent(attributes.TryGetValue("set-event", out string setEvent) ? setEvent : "apply", setting.ApplyValue);
            parserParams.AddEvent(attributes.TryGetValue("get-event", out string getEvent) ? getEvent : "cancel", setting.ReceiveValue);
            setting.Setup();
        }

        private static float Float(Dictionary<string, string> attributes, string name, float otherwise) =>
            attributes.TryGetValue(name, out string text) ? float.Parse(text, CultureInfo.InvariantCulture) : otherwise;
    }

    public static class Utilities
    {
        /// <summary>A sprite for the image bytes given: a blank one, as nothing is decoded or drawn.</summary>
        public static Sprite LoadSpriteRaw(byte[] image, float pixelsPerUnit = 100f) => Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));

        public static class ImageResources
        {
            private static Material _noGlowMat;

            public static Material NoGlowMat => _noGlowMat ??= new Material(Shader.Find("UI/Default NoGlow")) { name = "UINoGlow" };
        }

        public static string GetResourceContent(Assembly assembly, string resource)
        {
            using Stream stream = assembly.GetManifestResourceStream(resource) ?? throw new FileNotFoundException($"{assembly.GetName().Name} holds no resource {resource}");
            using StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }

    /// <summary>Parses the numbers and flags of markup attributes.</summary>
    public static class Parse
    {
        public static float Float(string value) => float.Parse(value, CultureInfo.InvariantCulture);

        public static int Int(string value) => int.Parse(value, CultureInfo.InvariantCulture);

        public static bool Bool(string value) => bool.Parse(value);
    }
}

namespace BeatSaberMarkupLanguage.Parser
{
    /// <summary>A host's member named by [UIValue].</summary>
    public class BSMLValue
    {
        private readonly object _host;
        private readonly MemberInfo _member;

        internal BSMLValue(object host, MemberInfo member)
        {
            _host = host;
            _member = member;
        }

        public object GetValue() => _member is PropertyInfo property ? property.GetValue(property.GetMethod.IsStatic ? null : _host) : ((FieldInfo)_member).GetValue(((FieldInfo)_member).IsStatic ? null : _host);

        public void SetValue(object value)
        {
            if (_member is PropertyInfo property)
            {
                property.SetValue(property.SetMethod.IsStatic ? null : _host, Convert(value, property.PropertyType));
            }
            else
            {
                FieldInfo field = (FieldInfo)_member;
                field.SetValue(field.IsStatic ? null : _host, Convert(value, field.FieldType));
            }
        }

        private static object Convert(object value, Type type) => value == null || type.IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /// <summary>A host's method named by [UIAction].</summary>
    public class BSMLAction
    {
        private readonly object _host;
        private readonly MethodInfo _method;

        internal BSMLAction(object host, MethodInfo method)
        {
            _host = host;
            _method = method;
        }

        /// <summary>
        /// Arguments beyond the method's own parameter count are dropped, so a handler with no
        /// parameters can still be called with a setting's new value. The library passes every
        /// argument as given, so such a call throws a parameter count error there.
        /// </summary>
        public object Invoke(params object[] parameters) => _method.Invoke(_method.IsStatic ? null : _host, parameters.Take(_method.GetParameters().Length).ToArray());
    }

    public class BSMLParserParams
    {
        internal readonly Dictionary<string, BSMLValue> values = new Dictionary<string, BSMLValue>();
        internal readonly Dictionary<string, BSMLAction> actions = new Dictionary<string, BSMLAction>();
        internal readonly Dictionary<string, GameObject> objectsById = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, List<Action>> _events = new Dictionary<string, List<Action>>();
        private readonly Dictionary<string, GameObject> _byKey = new Dictionary<string, GameObject>();

        internal BSMLParserParams(object host)
        {
            this.host = host;
        }

        public object host { get; }

        public void EmitEvent(string eventName)
        {
            foreach (string name in eventName.Split(',').Select(n => n.Trim()))
            {
                if (_events.TryGetValue(name, out List<Action> actions))
                {
                    foreach (Action action in actions.ToArray())
                    {
                        action();
                    }
                }
            }
        }

        public void AddEvent(string eventName, Action action)
        {
            foreach (string name in eventName.Split(',').Select(n => n.Trim()))
            {
                if (!_events.TryGetValue(name, out List<Action> actions))
                {
                    _events[name] = actions = new List<Action>();
                }
                actions.Add(action);
            }
        }

        /// <summary>The stand-in's own: the live control of this screen with this id, value or action name.</summary>
        public T Find<T>(string key) where T : Component
        {
            if (!_byKey.TryGetValue(key, out GameObject go) || go == null)
            {
                return null;
            }
            return go.GetComponent<T>() ?? go.GetComponent<ExternalComponents>()?.components.OfType<T>().FirstOrDefault();
        }

        internal void Add(string key, GameObject go) => _byKey[key] = go;

        internal BSMLValue Value(string id) => values.TryGetValue(id.TrimStart('~'), out BSMLValue value) ? value : throw new InvalidOperationException($"{host?.GetType().Name} has no [UIValue(\"{id}\")]");

        internal BSMLAction Action(string id) => actions.TryGetValue(id.TrimStart('#'), out BSMLAction action) ? action : throw new InvalidOperationException($"{host?.GetType().Name} has no [UIAction(\"{id}\")]");

        /// <summary>An attribute's text, or the host's value when it starts with "~".</summary>
        internal string Resolve(string text) => text.StartsWith("~") ? System.Convert.ToString(Value(text).GetValue(), CultureInfo.InvariantCulture) : text;
    }
}

namespace BeatSaberMarkupLanguage.Tags
{
    public abstract class BSMLTag
    {
        public abstract string[] Aliases { get; }

        public abstract GameObject CreateObject(Transform parent);

        /// <summary>Keeps the text of the object in the player's language.</summary>
        protected Component ConfigureLocalizedText(GameObject gameObject) => gameObject.AddComponent<Polyglot.LocalizedTextMeshProUGUI>();
    }
}

namespace BeatSaberMarkupLanguage.TypeHandlers
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentHandler : Attribute
    {
        public Type type;

        public ComponentHandler(Type type)
        {
            this.type = type;
        }
    }

    public abstract class TypeHandler
    {
        public abstract Dictionary<string, string[]> Props { get; }

        public abstract void HandleType(BSMLParser.ComponentTypeWithData componentType, BSMLParserParams parserParams);
    }
}
