/*
 * Backs a BSML settings view whose controls bind through UIValue properties that read and write
 * PluginConfig.instance. Setters for the menu environment, menu platform, note options and main
 * music file start a debounced coroutine that waits half a second of real time and then asks
 * RalnoTorController to rebuild. Music volume and the high-score music are applied right away, and
 * the remaining values are only stored. The music dropdowns start with one placeholder entry each
 * and are refilled from the plugin controller's lists on first activation and after a reload
 * click.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components.Settings;
using BeatSaberMarkupLanguage.ViewControllers;
using BeatSaberMarkupLanguage.Parser;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Linq;
using IPA.Utilities;

namespace RalnoTor
{
    [ViewDefinition("RalnoTor.UI.Setting.bsml")]
    public class SettingViewController : BSMLAutomaticViewController
    {
        [UIParams]
        private BSMLParserParams parserParams;
        /// <summary>
        /// Set once when the class is first used; falls back to an empty string when Plugin.Name is
        /// null.
        /// </summary>
        [UIValue("version")]
        internal static string version = Plugin.Name ?? "";
        /// <summary>
        /// The four list controls are injected by BSML and refilled by UpdateMusicChoices, so they
        /// must be bound before DidActivate calls it.
        /// </summary>
        [UIComponent("musicFileList")]
        private ListSetting musicFileList;
        [UIComponent("musicFileForClearList")]
        private ListSetting musicFileForClearList;
        [UIComponent("musicFileForFailList")]
        private ListSetting musicFileForFailList;
        [UIComponent("musicFileForHighScoreList")]
        private ListSetting musicFileForHighScoreList;

        /// <summary>
        /// Points at this controller after its first activation and stays null before that.
        /// </summary>
        public SettingViewController instance { get; private set; }

        /// <summary>
        /// Each holds the pending debounced update, or null when none is waiting, so a new change
        /// can stop the old one first.
        /// </summary>
        private Coroutine _updateEnvironmentCoroutine;
        private Coroutine _updateMusicCoroutine;

        private void UpdateView()
        {
            parserParams.EmitEvent("cancel");
        }

        protected override void DidActivate(bool firstActivation, bool addedToHierarchy, bool screenSystemEnabling)
        {
            // The base call runs first so the BSML view and its components are in place before the
            // lists are filled.
            base.DidActivate(firstActivation, addedToHierarchy, screenSystemEnabling);
            if (firstActivation)
            {
                instance = this;
                // Filled only on first activation; later activations keep the lists until the
                // reload button refills them.
                UpdateMusicChoices();
            }
        }

        private void UpdateMusicChoices()
        {
            Plugin.Log("UpdateMusicChoices");
            // ConvertAll copies each string list into a new List<object>, the element type
            // ListSetting.values takes; the controller's own lists are left as they are.
            musicFiles = Plugin.pluginController.musicFiles.ConvertAll<object>(x => x);
            musicFilesForResult = Plugin.pluginController.musicFilesForResult.ConvertAll<object>(x => x);
            musicFilesForHighScore = Plugin.pluginController.musicFilesForHighScore.ConvertAll<object>(x => x);

            musicFileList.values = musicFiles;
            // Clear and fail are given the same list object, so after this runs both controls
            // offer the same files.
            musicFileForClearList.values = musicFilesForResult;
            musicFileForFailList.values = musicFilesForResult;
            musicFileForHighScoreList.values = musicFilesForHighScore;

            // Setup is called after the values are assigned so each control redraws against its
            // new choices.
            musicFileList.Setup();
            musicFileForClearList.Setup();
            musicFileForFailList.Setup();
            musicFileForHighScoreList.Setup();
        }

        [UIValue("menuPlatform")]
        private string menuPlatform
        {
            get => PluginConfig.instance.menuPlatform;
            set
            {
                PluginConfig.instance.menuPlatform = value;
                // The value is stored first, so the delayed rebuild reads the new setting.
                UpdateEnvironment();
            }
        }

        [UIValue("gamePlatform")]
        private string gamePlatform
        {
            get => PluginConfig.instance.gamePlatform;
            set
            {
                // Only stored; unlike the menu platform, no environment rebuild is scheduled.
                PluginConfig.instance.gamePlatform = value;
            }
        }

        [UIValue("coloredNotes")]
        private bool coloredNotes
        {
            get => PluginConfig.instance.coloredNotes;
            set
            {
                PluginConfig.instance.coloredNotes = value;
                UpdateEnvironment();
            }
        }

        [UIValue("onlyLevitatingNotes")]
        private bool onlyLevitatingNotes
        {
            get => PluginConfig.instance.onlyLevitatingNotes;
            set
            {
                PluginConfig.instance.onlyLevitatingNotes = value;
                UpdateEnvironment();
            }
        }

        [UIValue("moreNotes")]
        private int moreNotes
        {
            get => PluginConfig.instance.moreNotes;
            set
            {
                PluginConfig.instance.moreNotes = value;
                UpdateEnvironment();
            }
        }

        /// <summary>
        /// The menu and game lists hold the same three entries but are separate list objects.
        /// </summary>
        [UIValue("menuPlatforms")]
        private List<object> menuPlatforms = new List<object>()
        {
            PlatformName.Disabled,
            PlatformName.EmptyRoom,
            PlatformName.Akihabara
        };

        [UIValue("gamePlatforms")]
        private List<object> gamePlatforms = new List<object>()
        {
            PlatformName.Disabled,
            PlatformName.EmptyRoom,
            PlatformName.Akihabara
        };

        private void UpdateEnvironment()
        {
            // Debounce: any pending update is stopped and a new one started, so only the last
            // change within half a second triggers a rebuild. Changes at 0 s and 0.3 s give a
            // single rebuild at about 0.8 s.
            if (_updateEnvironmentCoroutine != null)
            {
                StopCoroutine(_updateEnvironmentCoroutine);
            }
            _updateEnvironmentCoroutine = StartCoroutine(UpdateEnvironmentCoroutine());
        }

        private IEnumerator UpdateEnvironmentCoroutine()
        {
            try
            {
                // WaitForSecondsRealtime ignores Time.timeScale, so the delay holds even while
                // game time is paused or scaled.
                yield return new WaitForSecondsRealtime(0.5f);
                // After the delay the environment objects are cleaned up, the menu environment is
                // updated and the environment is loaded, in that order.
                RalnoTorController.instance.CleanupEnviromentObjects();
                RalnoTorController.instance.UpdateEnvironmentForMenu();
                RalnoTorController.instance.LoadEnvironment();
            }
            finally
            {
                // Clearing the handle in finally lets the next UpdateEnvironment see that nothing
                // is pending.
                _updateEnvironmentCoroutine = null;
            }
        }

        private static GameObject FindGameObjectInChildrenInner(string name, Transform parent, bool includeInactive)
        {
            // Transform.Find checks the direct children of parent first; the ?. yields null when
            // none has that name.
            GameObject gameObject = parent.Find(name)?.gameObject;
            // An inactive match is skipped unless includeInactive is set, and the search then goes
            // on into deeper levels.
            if (gameObject != null && (includeInactive || gameObject.activeInHierarchy))
            {
                return gameObject;
            }

            int childCount = parent.childCount;
            // Depth-first over the children in order; children with no children of their own are
            // skipped because their parent's Find already checked them. The first match wins, so
            // with two objects of the same name the one under the earlier child is returned.
            for (int i = 0; i < childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.childCount > 0)
                {
                    gameObject = FindGameObjectInChildrenInner(name, child, includeInactive);
                    if (gameObject != null && (includeInactive || gameObject.activeInHierarchy))
                    {
                        return gameObject;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Wraps the recursive search with logging; gameObject is always assigned and is null on
        /// every false return. With silent set, no log line is written.
        /// </summary>
        private static bool FindGameObjectInChildren(string name, GameObject parent, out GameObject gameObject, bool includeInactive = false, bool silent = false)
        {
            if (parent == null)
            {
                gameObject = null;
                if (!silent)
                {
                    Plugin.Log("FindGameObjectInChildren: '" + name + "' not found in ''");
                }
                return false;
            }

            gameObject = FindGameObjectInChildrenInner(name, parent.transform, includeInactive);
            if (gameObject == null)
            {
                if (!silent)
                {
                    Plugin.Log($"FindGameObjectInChildren: '{name}' not found in '{parent}'");
                }
                return false;
            }

            return true;
        }

        private List<object> _environmentChoices;

        [UIValue("environmentChoices")]
        private List<object> environmentChoices
        {
            get
            {
                // Built once and cached, so environments that appear later are not picked up by
                // this instance.
                if (_environmentChoices != null)
                {
                    return _environmentChoices;
                }

                // Default and Legacy always head the list, ahead of the names read from the game's
                // environment list.
                var choices = new List<object>()
                {
                    EnvironmentName.Default,
                    EnvironmentName.Legacy,
                };

                // The names come from the first EnvironmentOverrideSettingsPanelController found
                // among all loaded objects, inactive ones included, through its private
                // _allEnvironments field read with IPA's GetField.
                var settingsPanelController = Resources.FindObjectsOfTypeAll<EnvironmentOverrideSettingsPanelController>().FirstOrDefault();
                var environmentInfos = settingsPanelController.GetField<EnvironmentsListSO, EnvironmentOverrideSettingsPanelController>("_allEnvironments").environmentInfos;
                foreach (var environmentInfo in environmentInfos)
                {
                    if (environmentInfo.environmentName == "Fall Out Boy")
                    {
                        // Ignore "Fall Out Boy".
                        continue;
                    }

                    choices.Add(environmentInfo.environmentName);
                }

                _environmentChoices = choices;
                return _environmentChoices;
            }
        }

        [UIValue("menuEnvironment")]
        private string menuEnvironment
        {
            get => PluginConfig.instance.menuEnvironment;
            set
            {
                PluginConfig.instance.menuEnvironment = value;
                UpdateEnvironment();
            }
        }

        [UIValue("nko")]
        private bool nko
        {
            get => PluginConfig.instance.nko;
            // Only stored; no update is triggered.
            set => PluginConfig.instance.nko = value;
        }

        /// <summary>
        /// Each music list starts with a single placeholder so its control has a value before
        /// UpdateMusicChoices replaces the list; the high-score list starts with Default instead of
        /// Disabled.
        /// </summary>
        [UIValue("musicFiles")]
        private List<object> musicFiles = new List<object>()
        {
            MusicName.Disabled,
        };

        [UIValue("musicFilesForResult")]
        private List<object> musicFilesForResult = new List<object>()
        {
            MusicName.Disabled,
        };

        [UIValue("musicFilesForHighScore")]
        private List<object> musicFilesForHighScore = new List<object>()
        {
            MusicName.Default,
        };

        [UIValue("musicFile")]
        private string musicFile
        {
            get => PluginConfig.instance.musicFile;
            set
            {
                PluginConfig.instance.musicFile = value;
                // Goes through the same half-second debounce as the environment, using its own
                // coroutine handle.
                UpdateMusic();
            }
        }

        [UIValue("musicVolume")]
        private float musicVolume
        {
            get => PluginConfig.instance.musicVolume;
            set
            {
                PluginConfig.instance.musicVolume = value;
                // Volume is pushed to the plugin controller at once, without a delay, on every
                // change.
                Plugin.pluginController.UpdateVolume(value);
            }
        }

        [UIValue("musicFileForClear")]
        private string musicFileForClear
        {
            get => PluginConfig.instance.musicFileForClear;
            set
            {
                // The clear and fail music choices and their volumes are only stored; nothing is
                // updated when they change.
                PluginConfig.instance.musicFileForClear = value;
            }
        }

        [UIValue("musicFileForFail")]
        private string musicFileForFail
        {
            get => PluginConfig.instance.musicFileForFail;
            set
            {
                PluginConfig.instance.musicFileForFail = value;
            }
        }

        [UIValue("musicFileForHighScore")]
        private string musicFileForHighScore
        {
            get => PluginConfig.instance.musicFileForHighScore;
            set{
                PluginConfig.instance.musicFileForHighScore = value;
                // Applied right away on the controller, without the debounce used for the main
                // music file.
                RalnoTorController.instance.UpdateHighScoreMusic();
            }
        }

        [UIValue("musicVolumeForClear")]
        private float musicVolumeForClear
        {
            get => PluginConfig.instance.musicVolumeForClear;
            set
            {
                PluginConfig.instance.musicVolumeForClear = value;
            }
        }

        [UIValue("musicVolumeForFail")]
        private float musicVolumeForFail
        {
            get => PluginConfig.instance.musicVolumeForFail;
            set
            {
                PluginConfig.instance.musicVolumeForFail = value;
            }
        }

        [UIAction("musicFileFormatter")]
        private string musicFileFormatter(string value)
        {
            // Shows only the file name: "Music/theme.ogg" is displayed as "theme", while the
            // stored value keeps the full string.
            return Path.GetFileNameWithoutExtension(value);
        }

        private void UpdateMusic()
        {
            if (_updateMusicCoroutine != null)
            {
                StopCoroutine(_updateMusicCoroutine);
            }
            _updateMusicCoroutine = StartCoroutine(UpdateMusicCoroutine());
        }

        private IEnumerator UpdateMusicCoroutine()
        {
            try
            {
                yield return new WaitForSecondsRealtime(0.5f);
                // After the delay the music objects are cleaned up, the music buttons added and
                // the music updated, in that order.
                RalnoTorController.instance.CleanupMusicObjects();
                RalnoTorController.instance.AddMusicButtons();
                RalnoTorController.instance.UpdateMusic();
            }
            finally
            {
                // Cleared so the next UpdateMusic finds no pending run.
                _updateMusicCoroutine = null;
            }
        }

        [UIAction("reload_click")]
        private void OnReloadClick()
        {
            // The reload comes first so the refreshed choice lists read the new set of files.
            Plugin.pluginController.ReloadMusicFiles();
            UpdateMusicChoices();
        }

        [UIValue("license")]
        private static string license = "このソフトウェアには、下記のライセンスに従って他の開発者により作成されたソフトウェアモジュール、コンテンツが含まれています。" +
            "\r\nThis software contains software modules and contents created by other developers in accordance with the license below." +
            "\r\n\r\nBSIPA is licensed under the MIT License.\r\nCopyright (c) 2019 Sample Author\r\nhttps://github.com/bsmg/BeatSaber-IPA-Reloaded" +
            "\r\nhttps://github.com/bsmg/BeatSaber-IPA-Reloaded/blob/master/LICENSE" +
            "\r\n\r\nZENRIN City Asset is licensed under the MIT License.\r\nCopyright (c) ZENRIN CO., LTD.\r\nhttps://www.zenrin.co.jp/contents/product/service/3d/asset/index.html" +
            "\r\n\r\nMusic by Sample Composer is licensed under a Creative Commons Attribution 4.0 International License.\r\nCopyright (c) Sample Composer\r\nhttps://composer.example/about/" +
            "\r\n\r\nSound Effects by Sample Sound Studio\r\nCopyright (c) Sample Sound Studio\r\nhttps://sounds.example/" +
            "\r\n\r\nなにゴスクエア is licensed under the SIL Open Font License 1.1.\r\nCopyright (c) Sample Font Studio\r\nhttps://fonts.example/\r\n";

        /// <summary>
        /// With UseShellExecute, Process.Start hands the URL to the shell, which opens the default
        /// browser.
        /// </summary>
        [UIAction("OnTwitterLinkClick")]
        private void OnTwitterLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://social.example/creator") { UseShellExecute = true });
        }

        /// <summary>
        /// The remaining link handlers use the same shell launch, each with its own fixed address;
        /// Process.Start returns without waiting for the browser.
        /// </summary>
        [UIAction("OnYouTubeLinkClick")]
        private void OnYouTubeLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://video.example/creator") { UseShellExecute = true });
        }

        [UIAction("OnModsLinkClick")]
        private void OnModsLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://fanclub.example/posts/1804299") { UseShellExecute = true });
        }

        [UIAction("OnFanboxLinkClick")]
        private void OnFanboxLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://fanclub.example/") { UseShellExecute = true });
        }

        [UIAction("OnPatreonLinkClick")]
        private void OnPatreonLinkClick()
        {
            Process.Start(new ProcessStartInfo("https://support.example/creator") { UseShellExecute = true });
        }
    }
}
