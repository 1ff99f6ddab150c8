/*
 * Reports whether the NoteTweaker plugin is loaded. It asks the plugin manager on first access and
 * caches the answer in a nullable bool for later reads.
 */
using IPA.Loader;

namespace BeatSaberPlus_Multiplayer
{
    /// <summary>
    /// Module presence
    /// </summary>
    class ModulePresence
    {
        private static bool? m_NoteTweaker = null;
        public static bool NoteTweaker => m_NoteTweaker != null ? m_NoteTweaker.Value : (m_NoteTweaker = PluginManager.GetPluginFromId("BeatSaberPlus_NoteTweaker") != null).Value;
    }
}
