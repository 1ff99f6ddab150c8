/*
 * Shows the current NetworkManager status as text. The text starts from the status at build time
 * and then follows OnStatusChange, but only while the view is active, because the handler is added
 * on activation and removed on deactivation.
 */
using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using CP_SDK.XUI;
using CP_SDK_BS.UI;

namespace BeatSaberPlus_Multiplayer.UI
{
    /// <summary>
    /// Left view of the flow: the connection status.
    /// </summary>
    internal sealed class MultiplayerPLeftView : ViewController<MultiplayerPLeftView>
    {
        private XUIText m_Status;

        protected sealed override void OnViewCreation()
        {
            Templates.FullRectLayout(
                Templates.TitleBar("Status"),
                XUIText.Make(NetworkManager.Status.ToString()).Bind(ref m_Status)
            ).BuildUI(transform);
        }

        protected sealed override void OnViewActivation() => NetworkManager.OnStatusChange += NetworkManager_OnStatusChange;

        protected sealed override void OnViewDeactivation() => NetworkManager.OnStatusChange -= NetworkManager_OnStatusChange;

        private void NetworkManager_OnStatusChange(ENetworkStatus p_Status) => m_Status.SetText(p_Status.ToString());
    }
}
