// Stand-in for the UI library's (BSML) registries and attributes, plain: the singletons, the main menu's mod
// buttons, the settings menus and the gameplay-setup tabs that mods register, and the attributes that bind a
// host's members to a view. The host prints what is registered; a test or the host presses a menu button
// with MenuButtons.Click, the stand-in's own, which clicks as the game's buttons do.
using System;
using System.Collections.Generic;
using System.Linq;
using BeatSaberMarkupLanguage.Util;
using UnityEngine;

namespace BeatSaberMarkupLanguage.Util
{
    public class PersistentSingleton<T> where T : new()
    {
        private static T _instance;

        public static T instance => _instance ??= new T();
    }

    public class NotifiableSingleton<T> where T : new()
    {
        private static T _instance;

        public static T instance => _instance ??= new T();
    }
}

namespace BeatSaberMarkupLanguage.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class UIValue : Attribute
    {
        public string id;

        public UIValue(string id)
        {
            this.id = id;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class UIAction : Attribute
    {
        public string id;

        public UIAction(string id)
        {
            this.id = id;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class UIComponent : Attribute
    {
        public string id;

        public UIComponent(string id)
        {
            this.id = id;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class UIObject : Attribute
    {
        public string id;

        public UIObject(string id)
        {
            this.id = id;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class UIParams : Attribute
    {
    }

    /// <summary>Names the embedded .bsml resource of a view.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewDefinition : Attribute
    {
        public string Definition { get; }

        public ViewDefinition(string definition)
        {
            Definition = definition;
        }
    }
}

namespace BeatSaberMarkupLanguage.MenuButtons
{
    public class MenuButton
    {
        public MenuButton(string text, string hoverHint, Action onClick, bool interactable = true)
        {
            Text = text;
            HoverHint = hoverHint;
            OnClick = onClick;
            Interactable = interactable;
        }

        public string Text { get; }

        public string HoverHint { get; }

        public Action OnClick { get; }

        public bool Interactable { get; set; }
    }

    /// <summary>The mod buttons of the main menu.</summary>
    public class MenuButtons : Util.PersistentSingleton<MenuButtons>
    {
        private readonly List<MenuButton> _buttons = new List<MenuButton>();

        public IReadOnlyList<MenuButton> buttons => _buttons;

        public void RegisterButton(MenuButton menuButton)
        {
            if (!_buttons.Contains(menuButton))
            {
                _buttons.Add(menuButton);
            }
        }

        public void UnregisterButton(MenuButton menuButton) => _buttons.Remove(menuButton);

        /// <summary>The stand-in's own: the player presses the menu button with this text.</summary>
        public void Click(string text)
        {
            MenuButton button = _buttons.Last(b => b.Text == text);
            if (button.Interactable)
            {
                UnityEngine.Object.FindObjectOfType<BasicUIAudioManager>()?.HandleButtonClickEvent();
                button.OnClick();
            }
        }
    }
}

namespace BeatSaberMarkupLanguage.Settings
{
    /// <summary>The mod settings menus: a name, the view's resource and the host that view binds to.</summary>
    public class BSMLSettings : Util.PersistentSingleton<BSMLSettings>
    {
        private readonly List<(string name, string resource, object host)> _menus = new List<(string, string, object)>();

        public IEnumerable<string> menus => _menus.Select(m => m.name);

        public void AddSettingsMenu(string name, string resource, object host)
        {
            if (!_menus.Any(m => m.name == name))
            {
                _menus.Add((name, resource, host));
            }
        }

        public void RemoveSettingsMenu(object host) => _menus.RemoveAll(m => m.host == host);

        /// <summary>The stand-in's own: the player opens the settings menu of this name.</summary>
        public Parser.BSMLParserParams Open(string name)
        {
            (string _, string resource, object host) = _menus.Last(m => m.name == name);
            return BSMLParser.instance.Parse(Utilities.GetResourceContent(host.GetType().Assembly, resource), new GameObject(name), host);
        }
    }
}

namespace BeatSaberMarkupLanguage.GameplaySetup
{
    /// <summary>The tabs of the gameplay-setup panel beside the level list.</summary>
    public class GameplaySetup : NotifiableSingleton<GameplaySetup>
    {
        private readonly List<(string name, string resource, object host)> _tabs = new List<(string, string, object)>();

        public IEnumerable<string> tabs => _tabs.Select(t => t.name);

        public void AddTab(string name, string resource, object host)
        {
            _tabs.RemoveAll(t => t.name == name);
            _tabs.Add((name, resource, host));
        }

        public void RemoveTab(string name) => _tabs.RemoveAll(t => t.name == name);

        /// <summary>The stand-in's own: the player opens the tab of this name.</summary>
        public Parser.BSMLParserParams Open(string name)
        {
            (string _, string resource, object host) = _tabs.Last(t => t.name == name);
            return BSMLParser.instance.Parse(Utilities.GetResourceContent(host.GetType().Assembly, resource), new GameObject(name), host);
        }
    }
}
