/*
 * Installs and removes this plugin's Harmony patches through one shared Harmony instance with a
 * fixed id. ApplyHarmonyPatches patches every attributed class in the running assembly, then
 * patches PersistentCall by hand on game version 1.29.4 or later. Errors are logged, not thrown,
 * and leave IsPatched false so a later call tries again.
 */
using System;
using System.Reflection;
using UnityEngine;
using HarmonyLib;
using IPA.Utilities;

namespace PelviVik
{
	internal static class HarmonyHelper
	{
		static readonly string HarmonyId = "com.github.dralator." + Plugin.name;

		public static bool IsPatched { get; private set; } = false;
		public static bool IsPersistentCallPatched { get; private set; } = false;
		private static Harmony _harmony;

		/// <summary>
		/// Has its own flag, so a retried apply adds the PersistentCall patch only once.
		/// </summary>
		private static void PatchPersistentCall()
		{
			if (!IsPersistentCallPatched)
			{
				if (_harmony == null)
				{
					_harmony = new Harmony(HarmonyId);
				}
				PelviVik.HarmonyPatches.PersistentCallOnAfterDeserialize.Patch(_harmony);
				IsPersistentCallPatched = true;
			}
		}

		internal static void ApplyHarmonyPatches()
		{
			if (!IsPatched)
			{
				try
				{
					Logger.Debug("Applying Harmony patches");
					if (_harmony == null)
					{
						_harmony = new Harmony(HarmonyId);
					}
					_harmony.PatchAll(Assembly.GetExecutingAssembly());
					if (UnityGame.GameVersion >= new AlmostVersion("1.29.4"))
					{
						PatchPersistentCall();
					}
					IsPatched = true;
				}
				catch (Exception ex)
				{
					Logger.Critical("Error applying Harmony patches: " + ex.Message);
					Logger.Critical(ex);
				}
			}
		}

		internal static void RemoveHarmonyPatches()
		{
			if (IsPatched && _harmony != null)
			{
				try
				{
					Logger.Debug("Removing Harmony patches");
					// UnpatchSelf drops every patch made under this id, the manual PersistentCall
					// one included, which is why both flags are cleared.
					_harmony.UnpatchSelf();
					IsPatched = false;
					IsPersistentCallPatched = false;
				}
				catch (Exception ex)
				{
					Logger.Critical("Error removing Harmony patches: " + ex.Message);
					Logger.Critical(ex);
				}
			}
		}
	}
}
