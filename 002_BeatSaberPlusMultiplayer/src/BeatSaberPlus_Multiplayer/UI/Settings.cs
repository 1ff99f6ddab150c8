/*
 * Shows the multiplayer settings as four tabs (Lobby, GamePlay, Avatar, Commands) and keeps their
 * controls in step with the shared MPConfig instance. OnViewCreation builds the tab selector,
 * fills every control from the config and connects each one to OnSettingChanged. OnSettingChanged
 * copies every control value back into the config in one pass and makes the per-role command
 * toggles usable only while the command is enabled. RefreshSettings works the other way: it pushes
 * config values into the controls while m_PreventChanges blocks write-backs, then runs
 * OnSettingChanged once. The config is saved when the view is deactivated.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.Parser;
using HMUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace BeatSaberPlus_Multiplayer.UI
{
    /// <summary>
    /// Multiplayer settings screen.
    /// </summary>
    internal class Settings : BeatSaberPlus.SDK.UI.ResourceViewController<Settings>
    {
        [UIObject("TabSelector")]
        #pragma warning disable CS0649
        private GameObject m_TabSelector;
        /// <summary>
        /// Created in code under m_TabSelector in OnViewCreation rather than bound from markup; its
        /// selected cell index decides which tab GameObject is active.
        /// </summary>
        private TextSegmentedControl m_TabSelector_TabSelectorControl;

        
        #pragma warning restore CS0649

        [UIObject("LobbyTab")]
        #pragma warning disable CS0649
        private GameObject m_LobbyTab;
        [UIComponent("LobbyTab_StayReady")]
        private ToggleSetting m_LobbyTab_StayReady;
        [UIComponent("LobbyTab_CountdownSound")]
        private ToggleSetting m_LobbyTab_CountdownSound;
        #pragma warning restore CS0649


        [UIObject("GamePlayTab")]
        #pragma warning disable CS0649
        private GameObject m_GamePlayTab;
        [UIComponent("GamePlayTab_ShowRank")]
        private ToggleSetting m_GamePlayTab_ShowRank;
        [UIComponent("GamePlayTab_ShowAccDiff")]
        private ToggleSetting m_GamePlayTab_ShowAccDiff;
        #pragma warning restore CS0649

        [UIObject("AvatarTab")]
        #pragma warning disable CS0649
        private GameObject m_AvatarTab;
        [UIComponent("AvatarTab_Display")]
        private ToggleSetting m_AvatarTab_Display;
        [UIComponent("AvatarTab_Amount")]
        private IncrementSetting m_AvatarTab_Amount;
        [UIComponent("AvatarTab_DisplayNames")]
        private ToggleSetting m_AvatarTab_DisplayNames;
        #pragma warning restore CS0649

        [UIObject("CommandsTab")]
        #pragma warning disable CS0649
        private GameObject m_CommandsTab;
        [UIComponent("CommandsTab_CodeLabel")]
        private TextMeshProUGUI m_CommandsTab_CodeLabel;
        [UIComponent("CommandsTab_Code")]
        private ToggleSetting m_CommandsTab_Code;
        [UIComponent("CommandsTab_CodeViewers")]
        private ToggleSetting m_CommandsTab_CodeViewers;
        [UIComponent("CommandsTab_CodeSubscribers")]
        private ToggleSetting m_CommandsTab_CodeSubscribers;
        [UIComponent("CommandsTab_CodeVIP")]
        private ToggleSetting m_CommandsTab_CodeVIP;
        [UIComponent("CommandsTab_CodeModerators")]
        private ToggleSetting m_CommandsTab_CodeModerators;
        #pragma warning restore CS0649

        /// <summary>
        /// Set only while RefreshSettings is assigning control values, so that any change event
        /// raised during that batch returns early instead of copying a half-updated set of controls
        /// into the config.
        /// </summary>
        private bool m_PreventChanges = false;


        /// <summary>
        /// OnViewCreation event.
        /// </summary>
        protected sealed override void OnViewCreation()
        {
            var _Config = BeatSaberPlus.SDK.Config.JsonConfig<MPConfig>.Instance;
            // A single action is shared by every control. The reflection lookup needs NonPublic |
            // Instance because OnSettingChanged is private, and a renamed method would make
            // GetMethod return null.
            var _Event = new BSMLAction(this, this.GetType().GetMethod("OnSettingChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance), true);

            m_TabSelector_TabSelectorControl = BeatSaberPlus.SDK.UI.TextSegmentedControl.Create(m_TabSelector.transform as RectTransform, false, null);
            // The order of these texts sets the indices 0 to 3 that OnTabSelected maps to the
            // Lobby, GamePlay, Avatar and Commands tabs.
            m_TabSelector_TabSelectorControl.SetTexts(new[] { "<b><color=green>Lobby</color></b>", "<b><color=green>GamePlay</color></b>", "<b><color=green>Avatar</color></b>", "<b><color=green>Commands</color></b>" });
            m_TabSelector_TabSelectorControl.ReloadData();
            m_TabSelector_TabSelectorControl.didSelectCellEvent += this.OnTabSelected;

            // The tab labels contain rich text tags, so richText is turned on for every
            // TextMeshProUGUI child. Without it the tags would show up as literal text.
            var _Texts = m_TabSelector_TabSelectorControl.GetComponentsInChildren<TextMeshProUGUI>();
            foreach (var _Text in _Texts)
            { _Text.richText = true; }

            var _ConfigLobby = _Config.Lobby;
            // Each tab gets the same half-opacity background before its controls are filled from
            // its config section.
            BeatSaberPlus.SDK.UI.Backgroundable.SetOpacity(m_LobbyTab, 0.5f);
            BeatSaberPlus.SDK.UI.ToggleSetting.Setup(m_LobbyTab_StayReady, _Event, _ConfigLobby.StayReady, true);
            BeatSaberPlus.SDK.UI.ToggleSetting.Setup(m_LobbyTab_CountdownSound, _Event, _ConfigLobby.PlaySound, true);

            var _ConfigGamePlay = _Config.GamePlay;
            BeatSaberPlus.SDK.UI.Backgroundable.SetOpacity(m_GamePlayTab, 0.5f);
            BeatSaberPlus.SDK.UI.ToggleSetting.Setup(m_GamePlayTab_ShowRank, _Event, _ConfigGamePlay.ShowRank, true);
            BeatSaberPlus.SDK.UI.ToggleSetting.Setup(m_GamePlayTab_ShowAccDiff, _Event, _ConfigGamePlay.ShowAccDiff, true);

            var _ConfigAvatar = _Config.Avatar;
            BeatSaberPlus.SDK.UI.Backgroundable.SetOpacity(m_AvatarTab, 0.5f);
            BeatSaberPlus.SDK.UI.ToggleSetting.Setup(m_AvatarTab_Display, _Event, _ConfigAvatar.DisplayAvatar, true);
            BeatSaberPlus.SDK.UI.IncrementSetting.Setup(m_AvatarTab_Amount, _Event, null, _ConfigAvatar.AmountToDisplay, true);
            BeatSaberPlus.SDK.UI.ToggleSetting.Setup(m_AvatarTab_DisplayNames, _Event, _ConfigAvatar.DisplayNames, true);

            var _ConfigCommands = _Config.Commands;
            BeatSaberPlus.SDK.UI.Backgroundable.SetOpacity(m_CommandsTab, 0.5f);
            // The label is built from the configured command name, so it shows whatever
            // Code_Command holds when the view is created.
            m_CommandsTab_CodeLabel.text = "Enable command <b><color=green>" + _ConfigCommands.Code_Command + "</color></b>?";
            BeatSaberPlus.SDK.UI.ToggleSetting.Setup(m_CommandsTab_Code, _Event, _ConfigCommands.Code_Enabled, true);
            BeatSaberPlus.SDK.UI.ToggleSetting.Setup(m_CommandsTab_CodeModerators, _Event, _ConfigCommands.Code_Moderators, true);
            BeatSaberPlus.SDK.UI.ToggleSetting.Setup(m_CommandsTab_CodeVIP, _Event, _ConfigCommands.Code_VIP, true);
            BeatSaberPlus.SDK.UI.ToggleSetting.Setup(m_CommandsTab_CodeSubscribers, _Event,_ConfigCommands.Code_Subscribers, true);
            BeatSaberPlus.SDK.UI.ToggleSetting.Setup(m_CommandsTab_CodeViewers, _Event, _ConfigCommands.Code_Viewers, true);

            // Opens on the Lobby tab. The next call applies the initial interactable state of the
            // command role toggles. It also writes the controls back into the config, which can
            // change the avatar amount through its even rounding.
            this.OnTabSelected(null, 0);
            this.OnSettingChanged(null);
        }
        /// <summary>
        /// OnViewDeactivation event.
        /// </summary>
        protected sealed override void OnViewDeactivation()
        {
            // Changes made through the controls stay only in the in-memory config until this save.
            BeatSaberPlus.SDK.Config.JsonConfig<MPConfig>.Instance.Save();
        }

        private void OnTabSelected(SegmentedControl p_SegmentControl, int p_TabIndex)
        {
            // An index from 0 to 3 activates exactly one tab. Any other index hides all four.
            m_LobbyTab.SetActive(p_TabIndex == 0);
            m_GamePlayTab.SetActive(p_TabIndex == 1);
            m_AvatarTab.SetActive(p_TabIndex == 2);
            m_CommandsTab.SetActive(p_TabIndex == 3);
        }

        private void OnSettingChanged(object p_Value)
        {
            // Skips the whole write-back, including the interactable updates, while
            // RefreshSettings is running.
            if (m_PreventChanges == true)
                return;

            var _Config = BeatSaberPlus.SDK.Config.JsonConfig<MPConfig>.Instance;
            var _ConfigLobby = _Config.Lobby;
            _ConfigLobby.StayReady = m_LobbyTab_StayReady.Value;
            _ConfigLobby.PlaySound = m_LobbyTab_CountdownSound.Value;

            var _ConfigGamePlay = _Config.GamePlay;
            _ConfigGamePlay.ShowRank = m_GamePlayTab_ShowRank.Value;
            _ConfigGamePlay.ShowAccDiff = m_GamePlayTab_ShowAccDiff.Value;

            var _ConfigAvatar = _Config.Avatar;
            _ConfigAvatar.DisplayAvatar = m_AvatarTab_Display.Value;
            // Rounds the amount down to an even number. For example, 5 becomes (int)(5 / 2) * 2,
            // which is 4, while 4 stays 4.
            _ConfigAvatar.AmountToDisplay = ((int)(m_AvatarTab_Amount.Value / 2)) * 2;
            _ConfigAvatar.DisplayNames = m_AvatarTab_DisplayNames.Value;

            var _ConfigCommands = _Config.Commands;
            _ConfigCommands.Code_Enabled = m_CommandsTab_Code.Value;
            _ConfigCommands.Code_Moderators = m_CommandsTab_CodeModerators.Value;
            _ConfigCommands.Code_VIP = m_CommandsTab_CodeVIP.Value;
            _ConfigCommands.Code_Subscribers = m_CommandsTab_CodeSubscribers.Value;
            _ConfigCommands.Code_Viewers = m_CommandsTab_CodeViewers.Value;

            // The role toggles keep their stored values when the command is disabled. They only
            // become non-interactable until Code_Enabled is set again.
            m_CommandsTab_CodeModerators.interactable = _ConfigCommands.Code_Enabled;
            m_CommandsTab_CodeVIP.interactable = _ConfigCommands.Code_Enabled;
            m_CommandsTab_CodeSubscribers.interactable = _ConfigCommands.Code_Enabled;
            m_CommandsTab_CodeViewers.interactable = _ConfigCommands.Code_Enabled;
        }
        /// <summary>
        /// Reloads every control from the current config, for cases where the config changed
        /// outside this view. This assumes OnViewCreation has already bound the controls.
        /// </summary>
        internal void RefreshSettings()
        {
            // The guard is raised before the assignments and cleared only after all of them have
            // been made.
            m_PreventChanges = true;

            var _Config = BeatSaberPlus.SDK.Config.JsonConfig<MPConfig>.Instance;
            var _ConfigLobby = _Config.Lobby;
            m_LobbyTab_StayReady.Value = _ConfigLobby.StayReady;
            m_LobbyTab_CountdownSound.Value = _ConfigLobby.PlaySound;

            var _ConfigGamePlay = _Config.GamePlay;
            m_GamePlayTab_ShowRank.Value = _ConfigGamePlay.ShowRank;
            m_GamePlayTab_ShowAccDiff.Value = _ConfigGamePlay.ShowAccDiff;

            var _ConfigAvatar = _Config.Avatar;
            m_AvatarTab_Display.Value = _ConfigAvatar.DisplayAvatar;
            m_AvatarTab_Amount.Value = _ConfigAvatar.AmountToDisplay;
            m_AvatarTab_DisplayNames.Value = _ConfigAvatar.DisplayNames;

            var _ConfigCommands = _Config.Commands;
            m_CommandsTab_Code.Value = _ConfigCommands.Code_Enabled;
            m_CommandsTab_CodeModerators.Value = _ConfigCommands.Code_Moderators;
            m_CommandsTab_CodeVIP.Value = _ConfigCommands.Code_VIP;
            m_CommandsTab_CodeSubscribers.Value = _ConfigCommands.Code_Subscribers;
            m_CommandsTab_CodeViewers.Value = _ConfigCommands.Code_Viewers;

            m_PreventChanges = false;
            // A single pass after the guard is cleared refreshes the role toggles' interactable
            // state and stores the rounded avatar amount back in the config.
            this.OnSettingChanged(null);
        }
    }
}
