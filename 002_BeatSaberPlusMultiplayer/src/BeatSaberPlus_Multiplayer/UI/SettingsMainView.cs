/*
 * Edits the multiplayer settings in MPConfig through a view with four tabs: Lobby, GamePlay,
 * Avatar and Commands. OnViewCreation builds every tab and binds each toggle and the slider to a
 * field. RefreshSettings then copies the stored values into the widgets with write-back suspended,
 * and OnSettingChanged copies every widget into the config at once. Each widget change calls
 * OnSettingChanged again, which also enables or disables the role toggles from the command switch.
 * The config is saved only when the view is deactivated.
 */
using BeatSaberPlus_Multiplayer.Network;
using CP_SDK.UI;
using CP_SDK.UI.Components;
using CP_SDK.XUI;
using UnityEngine;
using static CP_SDK.XUI.Templates;

namespace BeatSaberPlus_Multiplayer.UI
{
    internal sealed class SettingsMainView : ViewController<SettingsMainView>
    {
        XUITabControl m_TabControl;
        XUIToggle     m_LobbyTab_StayReady;
        XUIToggle     m_LobbyTab_CountdownSound;
        XUIToggle     m_LobbyTab_AutoJoinHostChat;
        XUIToggle     m_GamePlayTab_ShowRank;
        XUIToggle     m_GamePlayTab_ShowAccDiff;
        XUIToggle     m_AvatarTab_Display;
        XUISlider     m_AvatarTab_Amount;
        XUIToggle     m_AvatarTab_DisplayNames;

        XUIToggle     m_CommandsTab_Code;
        XUIToggle     m_CommandsTab_CodeOnPrivate;
        XUIToggle     m_CommandsTab_CodeModerators;
        XUIToggle     m_CommandsTab_CodeVIP;
        XUIToggle     m_CommandsTab_CodeSubscribers;
        XUIToggle     m_CommandsTab_CodeViewers;

        /// <summary>
        /// Set while RefreshSettings loads the widgets. While it is set, OnSettingChanged ignores
        /// change callbacks and cannot copy half-loaded widget values into the config.
        /// </summary>
        bool          m_PreventChanges;

        protected sealed override void OnViewCreation()
        {
            FullRectLayoutMainView(TitleBar("Multiplayer | Settings"), XUITabControl.Make(
                ("Lobby", BuildLobbyTab()),
                ("GamePlay", BuildGamePlayTab()),
                ("Avatar", BuildAvatarTab()),
                ("Commands", BuildCommandsTab())
            ).Bind(ref m_TabControl)).SetBackground(true).BuildUI(transform);

            // The UI must be built before either call, because both read or write every bound
            // widget field.
            RefreshSettings();
            OnSettingChanged();
        }

        protected sealed override void OnViewDeactivation()
        {
            // This is the only save here; changes stay in memory until the view is deactivated.
            MPConfig.Instance.Save();
        }

        
        /// <summary>
        /// The tab builders only create and bind widgets; the stored values reach the widgets
        /// later, through RefreshSettings.
        /// </summary>
        private IXUIElement BuildLobbyTab()
        {
            return XUIVLayout.Make
            (
                XUIText.Make("Stay ready between maps"),
                XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_LobbyTab_StayReady),

                XUIText.Make("Play sound on countdown refresh"),
                XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_LobbyTab_CountdownSound),

                XUIText.Make("Automatically join Host chat if live"),
                XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_LobbyTab_AutoJoinHostChat)
            );
        }

        private IXUIElement BuildGamePlayTab()
        {
            return XUIVLayout.Make
            (
                XUIText.Make("Show rank indicator"),
                XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_GamePlayTab_ShowRank),

                XUIText.Make("Show accuracy difference"),
                XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_GamePlayTab_ShowAccDiff)
            );
        }

        private IXUIElement BuildAvatarTab()
        {
            return XUIVLayout.Make
            (
                XUIText.Make("Display avatars"),
                XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_AvatarTab_Display),

                XUIText.Make("Amount of avatar to display"),
                XUISlider.Make()
                         .SetMinValue(2)
                         .SetMaxValue(100)
                         .SetIncrements(1)
                         .SetInteger(true)
                         .OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_AvatarTab_Amount),

                XUIText.Make("Display names"),
                XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_AvatarTab_DisplayNames)
            );
        }

        private IXUIElement BuildCommandsTab()
        {
            // The command name is read only once, so the label keeps the name the config held when
            // the view was built.
            var l_Commands = MPConfig.Instance.Commands;

            return XUIVLayout.Make
            (
                XUIText.Make($"Enable command <b><color=green>{l_Commands.Code_Command}</color></b>?"),
                XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_CommandsTab_Code),

                XUIText.Make("Allow on private rooms (Host only)"),
                XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_CommandsTab_CodeOnPrivate),

                XUIHLayout.Make
                (
                    XUIVLayout.Make
                    (
                        XUIText.Make("Moderators"),
                        XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_CommandsTab_CodeModerators)
                    ),

                    XUIVLayout.Make
                    (
                        XUIText.Make("VIP"),
                        XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_CommandsTab_CodeVIP)
                    ),

                    XUIVLayout.Make
                    (
                        XUIText.Make("Subscribers"),
                        XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_CommandsTab_CodeSubscribers)
                    ),

                    XUIVLayout.Make
                    (
                        XUIText.Make("Viewers"),
                        XUIToggle.Make().OnValueChanged(_ => OnSettingChanged(), true).Bind(ref m_CommandsTab_CodeViewers)
                    )

                ).ForEachDirect<XUIVLayout>(x => x.SetWidth(30))
            );
        }

        
        private void OnSettingChanged()
        {
            if (m_PreventChanges)
                return;

            // Every section is overwritten from the widgets on each call, so one changed toggle
            // rewrites all settings with the values currently shown.
            var l_Config = MPConfig.Instance;

            var l_LobbySection = l_Config.Lobby;
            l_LobbySection.StayReady            = m_LobbyTab_StayReady.Element.GetValue();
            l_LobbySection.PlaySound            = m_LobbyTab_CountdownSound.Element.GetValue();
            l_LobbySection.AutoJoinHostChat     = m_LobbyTab_AutoJoinHostChat.Element.GetValue();

            var l_GamePlaySection = l_Config.GamePlay;
            l_GamePlaySection.ShowRank          = m_GamePlayTab_ShowRank.Element.GetValue();
            l_GamePlaySection.ShowAccDiff       = m_GamePlayTab_ShowAccDiff.Element.GetValue();
            
            var l_AvatarSection = l_Config.Avatar;
            l_AvatarSection.DisplayAvatar       = m_AvatarTab_Display.Element.GetValue();
            // The slider reports a float. The cast truncates, which loses nothing because the
            // slider holds only integers.
            l_AvatarSection.AmountToDisplay     = (int)m_AvatarTab_Amount.Element.GetValue();
            l_AvatarSection.DisplayNames        = m_AvatarTab_DisplayNames.Element.GetValue();

            var l_Commands = l_Config.Commands;
            l_Commands.Code_Enabled             = m_CommandsTab_Code.Element.GetValue();
            l_Commands.Code_AllowOnPrivate      = m_CommandsTab_CodeOnPrivate.Element.GetValue();
            l_Commands.Code_Moderators          = m_CommandsTab_CodeModerators.Element.GetValue();
            l_Commands.Code_VIP                 = m_CommandsTab_CodeVIP.Element.GetValue();
            l_Commands.Code_Subscribers         = m_CommandsTab_CodeSubscribers.Element.GetValue();
            l_Commands.Code_Viewers             = m_CommandsTab_CodeViewers.Element.GetValue();

            // The four role toggles can be used only while the command is enabled; the
            // private-room toggle stays usable either way. Disabled toggles still have their
            // values saved.
            m_CommandsTab_CodeModerators.SetInteractable(l_Commands.Code_Enabled);
            m_CommandsTab_CodeVIP.SetInteractable(l_Commands.Code_Enabled);
            m_CommandsTab_CodeSubscribers.SetInteractable(l_Commands.Code_Enabled);
            m_CommandsTab_CodeViewers.SetInteractable(l_Commands.Code_Enabled);
        }

        /// <summary>
        /// Reloads every widget from MPConfig. Because it is internal, other code can call it to
        /// show config changes made elsewhere.
        /// </summary>
        internal void RefreshSettings()
        {
            // Turns the guard on, so the SetValue calls below cannot write into the config partway
            // through the load.
            m_PreventChanges = true;

            var l_Config = MPConfig.Instance;

            var l_LobbySection = l_Config.Lobby;
            m_LobbyTab_StayReady.SetValue(l_LobbySection.StayReady);
            m_LobbyTab_CountdownSound.SetValue(l_LobbySection.PlaySound);
            m_LobbyTab_AutoJoinHostChat.SetValue(l_LobbySection.AutoJoinHostChat);

            var l_GamePlaySection = l_Config.GamePlay;
            m_GamePlayTab_ShowRank.SetValue(l_GamePlaySection.ShowRank);
            m_GamePlayTab_ShowAccDiff.SetValue(l_GamePlaySection.ShowAccDiff);

            var l_AvatarSection = l_Config.Avatar;
            m_AvatarTab_Display.SetValue(l_AvatarSection.DisplayAvatar);
            m_AvatarTab_Amount.SetValue(l_AvatarSection.AmountToDisplay);
            m_AvatarTab_DisplayNames.SetValue(l_AvatarSection.DisplayNames);

            var l_Commands = l_Config.Commands;
            m_CommandsTab_Code.SetValue(l_Commands.Code_Enabled);
            m_CommandsTab_CodeOnPrivate.SetValue(l_Commands.Code_AllowOnPrivate);
            m_CommandsTab_CodeModerators.SetValue(l_Commands.Code_Moderators);
            m_CommandsTab_CodeVIP.SetValue(l_Commands.Code_VIP);
            m_CommandsTab_CodeSubscribers.SetValue(l_Commands.Code_Subscribers);
            m_CommandsTab_CodeViewers.SetValue(l_Commands.Code_Viewers);

            // Turns the guard off, then runs one full write-back so that the config and the role
            // toggles' interactable state match the loaded widgets.
            m_PreventChanges = false;
            OnSettingChanged();
        }
    }
}
