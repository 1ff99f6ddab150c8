using CP_SDK.UI;
using CP_SDK.XUI;

namespace BeatSaberPlus_Multiplayer.UI
{
    /// <summary>
    /// Left half of the module's settings: what the module is.
    /// </summary>
    internal sealed class SettingsLeftView : ViewController<SettingsLeftView>
    {
        protected sealed override void OnViewCreation()
        {
            Templates.FullRectLayout(
                Templates.TitleBar("Multiplayer+"),
                XUIText.Make("Multiplayer rooms, avatars and scoreboards.")
            ).BuildUI(transform);
        }
    }
}
