/*
 * Reaches BSML's menu buttons, settings, gameplay setup and parser singletons through reflection.
 * The static fields look up the generic singleton types by assembly-qualified name and close them
 * over each target type. They then read each static "instance" property once, during type
 * initialization. The methods below call the resolved instances by method name through the
 * Reflection.InvokeMethod extensions. If a lookup returns null, the next MakeGenericType or
 * GetProperty call throws, so the first use of UI fails with a TypeInitializationException.
 */
using System;
using System.Reflection;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.GameplaySetup;
using BeatSaberMarkupLanguage.MenuButtons;
using BeatSaberMarkupLanguage.Settings;
using BeatSaberMarkupLanguage.Tags;
using BeatSaberMarkupLanguage.TypeHandlers;
using UnityEngine;
using IPALogger = IPA.Logging.Logger;
using Logger = PelviVik.Logger;
using HMUI;
using Object = System.Object;

namespace PelviVik
{
	/// <summary>
	/// A class to make utilization of Beat Sabers UI API easier.
	/// </summary>
	public static class UI
	{
		/// <summary>
		/// The ?? tries the BSML utility location first and falls back to the HMLib name only when
		/// the first lookup returns null.
		/// </summary>
		private static readonly Type persistentSingletonType =
			Type.GetType("BeatSaberMarkupLanguage.Util.PersistentSingleton`1, BSML") ?? Type.GetType("PersistentSingleton`1, HMLib");

		private static readonly Type menuButtonsType = typeof(MenuButtons);
		private static readonly Type menuButtonsSingletonType = persistentSingletonType.MakeGenericType(new Type[] { menuButtonsType });
		/// <summary>
		/// Read once and cached in a readonly field, so a singleton instance created later is never
		/// picked up.
		/// </summary>
		private static readonly object menuButtonsInstance = menuButtonsSingletonType.GetProperty("instance").GetValue(null);

		private static readonly Type bsmlSettingsType = typeof(BSMLSettings);
		private static readonly Type bsmlSettingsSingletonType = persistentSingletonType.MakeGenericType(new Type[] { bsmlSettingsType });
		private static readonly object bsmlSettingsInstance = bsmlSettingsSingletonType.GetProperty("instance").GetValue(null);
		private static readonly MethodInfo addSettingsMenuMethod = bsmlSettingsType.GetMethod("AddSettingsMenu");
		private static readonly MethodInfo removeSettingsMenuMethod = bsmlSettingsType.GetMethod("RemoveSettingsMenu");

		private static readonly Type notifiableSingletonType =
			Type.GetType("BeatSaberMarkupLanguage.Util.NotifiableSingleton`1, BSML") ?? Type.GetType("BeatSaberMarkupLanguage.Components.NotifiableSingleton`1, BSML");
		private static readonly Type gameplaySetupType = Type.GetType("BeatSaberMarkupLanguage.GameplaySetup.GameplaySetup, BSML");
		private static readonly Type gameplaySetupSingletonType = notifiableSingletonType.MakeGenericType(new Type[] { gameplaySetupType });
		private static readonly object gameplaySetupInstance = gameplaySetupSingletonType.GetProperty("instance").GetValue(null);
		/// <summary>
		/// Selects AddTab by its exact (string, string, object) signature, because a lookup by name
		/// alone throws AmbiguousMatchException when overloads exist.
		/// </summary>
		private static readonly MethodInfo addTabMethod = gameplaySetupType.GetMethod("AddTab", new Type[] { typeof(string), typeof(string), typeof(object) });
		private static readonly MethodInfo removeTabMethod = gameplaySetupType.GetMethod("RemoveTab");

		private static readonly Type bsmlParserType = Type.GetType("BeatSaberMarkupLanguage.BSMLParser, BSML");
		private static readonly Type bsmlParserSingletonType = persistentSingletonType.MakeGenericType(new Type[] { bsmlParserType });
		private static readonly object bsmlParserInstance = bsmlParserSingletonType.GetProperty("instance").GetValue(null);

		private static object menuButtons => menuButtonsInstance;

		public static object bsmlSettings => bsmlSettingsInstance;

		public static MethodInfo addSettingsMenu => addSettingsMenuMethod;

		public static MethodInfo removeSettingsMenu => removeSettingsMenuMethod;

		public static object gameplaySetup => gameplaySetupInstance;

		public static MethodInfo addTab => addTabMethod;

		public static MethodInfo removeTab => removeTabMethod;

		private static object bsmlParser => bsmlParserInstance;

        /// <summary>Registers a <see cref="MenuButton"/> with the given <paramref name="text"/> in the main menu.</summary>
        public static MenuButton RegisterButton(string text, Action onClick)
		{
            // The button is returned so the caller can pass the same object to UnregisterButton
            // later.
            MenuButton button = new MenuButton(text, "", onClick, true);
            // The delegate type passed to MethodAccessor comes from the static type of the
            // argument, here Action<MenuButton>.
            menuButtons.InvokeMethod("RegisterButton", button);
            return button;
        }

        public static void UnregisterButton(MenuButton menuButton) => 
			menuButtons.InvokeMethod("UnregisterButton", menuButton);

		public static void RegisterTag(BSMLTag tag) =>
			bsmlParser.InvokeMethod("RegisterTag", tag);

		public static void RegisterTypeHandler(TypeHandler typeHandler) =>
			bsmlParser.InvokeMethod("RegisterTypeHandler", typeHandler);

		/// <summary>
		/// The three arguments make the lookup use Action&lt;string, string, object&gt; for the
		/// target method.
		/// </summary>
		internal static void AddSettingsMenu(string name, string resource, object host) =>
			bsmlSettings.InvokeMethod("AddSettingsMenu", name, resource, host);

		internal static void RemoveSettingsMenu(object host) =>
			bsmlSettings.InvokeMethod("RemoveSettingsMenu", host);
	}
}
