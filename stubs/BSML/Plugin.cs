// Stand-in for the UI library as the loader knows it: a plug-in (id "BeatSaberMarkupLanguage") that other mods
// look up to see that it is there.
using IPA;

namespace BeatSaberMarkupLanguage
{
    [Plugin(RuntimeOptions.SingleStartInit)]
    internal class Plugin
    {
    }
}

namespace BeatSaberMarkupLanguage.Util
{
    /// <summary>A singleton the library binds in its container: here the library's own singleton.</summary>
    public static class ZenjectSingleton<T> where T : new()
    {
        public static T Instance => PersistentSingleton<T>.instance;
    }
}

namespace BeatSaberMarkupLanguage.Tags
{
    /// <summary>The library's text tag: makes a text object under a parent.</summary>
    public class TextTag : BSMLTag
    {
        public override string[] Aliases => new[] { "text", "label" };

        public override UnityEngine.GameObject CreateObject(UnityEngine.Transform parent)
        {
            var gameObject = new UnityEngine.GameObject("BSMLText");
            gameObject.transform.SetParent(parent, false);
            gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            return gameObject;
        }
    }
}
