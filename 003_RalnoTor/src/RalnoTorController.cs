/*
 * Runs as a single persistent component that reacts to active-scene changes. On entering the menu
 * or a level it first undoes what it did before. It then hides parts of the game's menu, loads a
 * platform from embedded asset bundles and, in the menu only, loads an environment scene, adds
 * note copies and builds a play/stop panel. Music is picked by ChosenMusic from the config and the
 * results on screen. Update polls the results view every frame, switching music when results
 * appear or close. Loaded clips are cached per file until ReloadMusicFiles rebuilds the file
 * lists.
 */
using HMUI;
using IPA.Utilities;
using RalnoTor.HarmonyPatches;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace RalnoTor
{
    /// <summary>
    /// Plays the chosen music in the menu and on the results screen, and puts the chosen platform,
    /// environment and note decorations into the menu and the chosen platform into a level.
    /// </summary>
    public class RalnoTorController : MonoBehaviour
    {
        public static RalnoTorController instance { get; private set; }

        /// <summary>
        /// Music files are paths relative to the game's folder, e.g. "Music/menu.ogg".
        /// </summary>
        internal List<string> musicFiles = new List<string>();
        /// <summary>
        /// Built by ReloadMusicFiles: the same files as musicFiles, starting with Disabled.
        /// </summary>
        internal List<string> musicFilesForResult = new List<string>();
        /// <summary>
        /// Starts with Default, then Disabled, then the files.
        /// </summary>
        internal List<string> musicFilesForHighScore = new List<string>();

        private const string musicFolder = "Music";
        private const string menuSceneName = "MainMenu";
        private const string gameSceneName = "GameCore";
        /// <summary>
        /// Scene loaded additively when the menu environment is Legacy.
        /// </summary>
        private const string legacySceneName = "DefaultEnvironment";

        private AudioSource _audioSource;
        private Coroutine _playMusicCoroutine;
        /// <summary>
        /// Loaded clips by relative path, so replaying a file skips the disk read; destroyed when
        /// the file list is reloaded.
        /// </summary>
        private readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
        /// <summary>
        /// Objects this component created and owns; CleanupEnviromentObjects destroys them.
        /// </summary>
        private readonly List<GameObject> _environmentObjects = new List<GameObject>();
        /// <summary>
        /// Game objects this component deactivated; cleanup turns them back on instead of
        /// destroying them.
        /// </summary>
        private readonly List<GameObject> _hiddenObjects = new List<GameObject>();
        private string _environmentScene;
        private bool _inMenu;
        /// <summary>
        /// Root of the play/stop panel, null while the panel is not built.
        /// </summary>
        private GameObject _songPlayer;
        private ImageView _songProgress;
        /// <summary>
        /// The results on screen, or null while the menu music is chosen.
        /// </summary>
        private LevelCompletionResults _results;
        private bool _newHighScore;
        private ResultsViewController _resultsViewController;
        /// <summary>
        /// Last results object seen in the results view, compared by reference so each shown result
        /// switches music only once.
        /// </summary>
        private LevelCompletionResults _shownResults;

        private void Awake()
        {
            // A second copy removes only its component and leaves the first instance and its scene
            // handler in place.
            if (instance != null)
            {
                Destroy(this);
                return;
            }
            DontDestroyOnLoad(gameObject);
            instance = this;
            _audioSource = gameObject.AddComponent<AudioSource>();
            // Looping, so the chosen music repeats until stopped.
            _audioSource.loop = true;
            ReloadMusicFiles();
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        private void OnDestroy()
        {
            // A duplicate destroyed in Awake must not unsubscribe or clean up what belongs to the
            // live instance.
            if (instance != this)
            {
                return;
            }
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            CleanupEnviromentObjects();
            CleanupMusicObjects();
            instance = null;
        }

        private void Update()
        {
            if (_songProgress != null && _audioSource.clip != null)
            {
                // The bar's width tracks playback: 30 s into a 120 s clip gives anchorMax.x =
                // 0.25; the height stays at 0.03.
                _songProgress.rectTransform.anchorMax = new Vector2(_audioSource.time / _audioSource.clip.length, 0.03f);
            }
            UpdateResults();
        }

        /// <summary>
        /// Switches to the results music when new results are shown after a level that ended by
        /// itself (a quit or restart shows none), and back to the menu music when they are closed.
        /// </summary>
        private void UpdateResults()
        {
            // Results are only tracked in the menu and after the results view has been found on
            // entering it.
            if (!_inMenu || _resultsViewController == null)
            {
                return;
            }
            if (_resultsViewController.isActivated)
            {
                var results = _resultsViewController.GetField<LevelCompletionResults, ResultsViewController>("_levelCompletionResults");
                if (results != _shownResults)
                {
                    _shownResults = results;
                    // Only a level that ended by itself changes the music; a quit or restart keeps
                    // _results unchanged, so the menu music plays on.
                    if (PrepareLevelCompletionResultsFillLevelCompletionResults.lastLevelEndAction == LevelCompletionResults.LevelEndAction.None)
                    {
                        _results = results;
                        _newHighScore = _resultsViewController.GetField<bool, ResultsViewController>("_newHighScore");
                        UpdateMusic();
                    }
                }
            }
            else if (_results != null)
            {
                _results = null;
                UpdateMusic();
            }
        }

        private void OnActiveSceneChanged(Scene previous, Scene next)
        {
            _inMenu = next.name == menuSceneName;
            // Any other scene becoming active leaves the current objects and music untouched.
            if (!_inMenu && next.name != gameSceneName)
            {
                return;
            }
            _results = null;
            // Cleanup runs before the new setup so hidden objects are reactivated and earlier
            // copies destroyed before anything is hidden or added again.
            CleanupEnviromentObjects();
            CleanupMusicObjects();
            if (_inMenu)
            {
                UpdateEnvironmentForMenu();
            }
            LoadEnvironment();
            if (_inMenu)
            {
                _resultsViewController = Resources.FindObjectsOfTypeAll<ResultsViewController>().FirstOrDefault();
                // Takes the results already held by the view as seen, so results left from before
                // entering the menu do not trigger results music.
                _shownResults = _resultsViewController?.GetField<LevelCompletionResults, ResultsViewController>("_levelCompletionResults");
                AddMusicButtons();
                UpdateMusic();
            }
        }

        /// <summary>
        /// Menu music while no results are shown; otherwise the fail, high-score or clear music.
        /// "Default" for a high score means the clear music.
        /// </summary>
        private (string file, float volume) ChosenMusic()
        {
            var config = PluginConfig.instance;
            if (_results == null)
            {
                return (config.musicFile, config.musicVolume);
            }
            // Failure is checked first, so a failed play never gets the clear or high-score music.
            if (_results.levelEndStateType == LevelCompletionResults.LevelEndStateType.Failed)
            {
                return (config.musicFileForFail, config.musicVolumeForFail);
            }
            if (_newHighScore && config.musicFileForHighScore != MusicName.Default)
            {
                // High-score music uses the clear volume; there is no separate high-score volume.
                return (config.musicFileForHighScore, config.musicVolumeForClear);
            }
            return (config.musicFileForClear, config.musicVolumeForClear);
        }

        internal void ReloadMusicFiles()
        {
            // Clips are destroyed because cached paths may now point to different files.
            foreach (AudioClip clip in _clips.Values)
            {
                Destroy(clip);
            }
            _clips.Clear();
            string folder = Path.Combine(UnityGame.InstallPath, musicFolder);
            // Only .ogg and .wav files are kept, stored as "Music" joined with the file name and
            // sorted; e.g. a.ogg, b.mp3 and c.wav give two entries, for a.ogg and c.wav. A missing
            // folder gives an empty list.
            var files = Directory.Exists(folder)
                ? Directory.GetFiles(folder).Where(x => AudioTypeOf(x) != AudioType.UNKNOWN).Select(x => Path.Combine(musicFolder, Path.GetFileName(x))).OrderBy(x => x).ToList()
                : new List<string>();
            Plugin.Log($"Music files: {files.Count}");
            musicFiles = files.Prepend(MusicName.Disabled).ToList();
            musicFilesForResult = files.Prepend(MusicName.Disabled).ToList();
            // Prepending Disabled and then Default puts Default first.
            musicFilesForHighScore = files.Prepend(MusicName.Disabled).Prepend(MusicName.Default).ToList();
        }

        private static AudioType AudioTypeOf(string file)
        {
            // The extension is lowercased, so ".OGG" counts as Ogg Vorbis.
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".ogg":
                    return AudioType.OGGVORBIS;
                case ".wav":
                    return AudioType.WAV;
                default:
                    return AudioType.UNKNOWN;
            }
        }

        /// <summary>
        /// Only the menu music follows this volume; the results music keeps its own.
        /// </summary>
        internal void UpdateVolume(float volume)
        {
            if (_results == null)
            {
                // While results are shown the change is not applied to the playing music.
                _audioSource.volume = volume;
            }
        }

        private void StopMusic()
        {
            if (_playMusicCoroutine != null)
            {
                StopCoroutine(_playMusicCoroutine);
                _playMusicCoroutine = null;
            }
            _audioSource.Stop();
            // Lets the game's song preview play again once this music stops.
            LevelCollectionViewControllerSongPlayerCrossfadeToLevelAsync.disableSongPreview = false;
        }

        internal void UpdateMusic()
        {
            StopMusic();
            var (file, volume) = ChosenMusic();
            // Disabled and Default both mean silence, and outside the menu music only stops.
            if (_inMenu && file != MusicName.Disabled && file != MusicName.Default)
            {
                _playMusicCoroutine = StartCoroutine(PlayMusic(file, volume));
            }
        }

        internal void UpdateHighScoreMusic()
        {
            // Reacts only when a high score is on screen, the one case where the high-score choice
            // is used.
            if (_results != null && _newHighScore)
            {
                UpdateMusic();
            }
        }

        private IEnumerator PlayMusic(string file, float volume)
        {
            if (!_clips.TryGetValue(file, out AudioClip clip))
            {
                // The relative path is made absolute and turned into a file URI for
                // UnityWebRequest.
                string uri = new Uri(Path.Combine(UnityGame.InstallPath, file)).AbsoluteUri;
                using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(uri, AudioTypeOf(file)))
                {
                    yield return request.SendWebRequest();
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        Plugin.Log($"Music '{file}' not loaded: {request.error}");
                        // A failed load caches nothing, so the next UpdateMusic tries the file
                        // again.
                        yield break;
                    }
                    clip = DownloadHandlerAudioClip.GetContent(request);
                    _clips.AddOrUpdate(file, clip);
                }
            }
            _audioSource.clip = clip;
            _audioSource.volume = volume;
            _audioSource.Play();
            // The game's song preview would play over this music.
            LevelCollectionViewControllerSongPlayerCrossfadeToLevelAsync.disableSongPreview = true;
            Plugin.Log($"Playing '{file}' at volume {volume:0.00}");
        }

        internal void CleanupMusicObjects()
        {
            StopMusic();
            if (_songPlayer != null)
            {
                Destroy(_songPlayer);
            }
            _songPlayer = null;
            _songProgress = null;
        }

        /// <summary>
        /// Builds the song-player panel in the menu: a play/stop button copied from the game's, the
        /// file name and the song's progress, the last two copied from the button's text and image.
        /// </summary>
        internal void AddMusicButtons()
        {
            // No panel is built while the menu music is disabled.
            if (!_inMenu || PluginConfig.instance.musicFile == MusicName.Disabled)
            {
                return;
            }
            // Layer 5 is Unity's built-in UI layer.
            _songPlayer = new GameObject("RalnoTorSongPlayer") { layer = 5 };
            var view = _songPlayer.AddComponent<ViewController>();
            // Button below the centre, file name above it at y 10, progress bar at y -15; Update
            // resizes the bar.
            Utils.CreateButton("Play/Stop", view, 0f, -10f, 30f, 8f, OnPlayStopClick);
            Utils.CreateText(Path.GetFileNameWithoutExtension(PluginConfig.instance.musicFile), view, 0f, 10f, 60f, 8f, 4f, Color.white);
            _songProgress = Utils.CreateProgress(view, 0f, -15f);
        }

        private void OnPlayStopClick()
        {
            if (_audioSource.isPlaying)
            {
                // Only halts the audio; clicking again runs UpdateMusic, which restarts the clip
                // from the beginning using the cached clip.
                _audioSource.Stop();
            }
            else
            {
                UpdateMusic();
            }
        }

        internal void CleanupEnviromentObjects()
        {
            foreach (GameObject gameObject in _environmentObjects)
            {
                Destroy(gameObject);
            }
            _environmentObjects.Clear();
            // Hidden objects may already be destroyed by a scene change, so only those still alive
            // are reactivated.
            foreach (GameObject gameObject in _hiddenObjects.Where(x => x != null))
            {
                gameObject.SetActive(true);
            }
            _hiddenObjects.Clear();
            // The environment scene is unloaded only while it is still loaded.
            if (_environmentScene != null && SceneManager.GetSceneByName(_environmentScene).isLoaded)
            {
                SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName(_environmentScene));
            }
            _environmentScene = null;
        }

        private void Hide(GameObject gameObject)
        {
            // Objects already inactive are not recorded, so cleanup does not turn on something the
            // game had hidden.
            if (gameObject != null && gameObject.activeSelf)
            {
                gameObject.SetActive(false);
                _hiddenObjects.Add(gameObject);
            }
        }

        private static bool IsShown(GameObject note)
        {
            // With onlyLevitatingNotes on, only notes whose names start with "Levitating" count as
            // shown; with it off, all do.
            return !PluginConfig.instance.onlyLevitatingNotes || note.name.StartsWith("Levitating");
        }

        private static IEnumerable<GameObject> MenuNotes()
        {
            // Yields nothing when the notes container is absent.
            Transform notes = GameObject.Find("MenuEnvironmentCore/Notes")?.transform;
            for (int i = 0; notes != null && i < notes.childCount; i++)
            {
                yield return notes.GetChild(i).gameObject;
            }
        }

        /// <summary>
        /// Hides what the chosen platform, environment and note decorations replace in the game's
        /// menu.
        /// </summary>
        internal void UpdateEnvironmentForMenu()
        {
            var config = PluginConfig.instance;
            if (config.menuPlatform != PlatformName.Disabled || config.menuEnvironment != EnvironmentName.Default)
            {
                Hide(GameObject.Find("MenuEnvironmentCore/DefaultMenuEnvironment"));
            }
            // Copied to a list before hiding. With colored notes on, every note is hidden, since
            // LoadEnvironment puts a colored note where each shown one was; otherwise only notes
            // that IsShown rejects are hidden.
            foreach (GameObject note in MenuNotes().ToList())
            {
                if (config.coloredNotes || !IsShown(note))
                {
                    Hide(note);
                }
            }
        }

        /// <summary>
        /// Loads the platform of the menu or the level, and in the menu the chosen environment and
        /// the note decorations.
        /// </summary>
        internal void LoadEnvironment()
        {
            var config = PluginConfig.instance;
            string platform = _inMenu ? config.menuPlatform : config.gamePlatform;
            // Only the two named platforms have embedded bundles; any other name loads nothing.
            byte[] platformBundle = platform == PlatformName.EmptyRoom ? Properties.Resources.empty_room
                : platform == PlatformName.Akihabara ? Properties.Resources.fenrovex_akihabara : null;
            if (platformBundle != null)
            {
                _environmentObjects.Add(LoadAsset(platformBundle, platform));
                Plugin.Log($"Platform {platform} loaded");
            }
            if (!_inMenu)
            {
                return;
            }

            if (config.menuEnvironment != EnvironmentName.Default)
            {
                // Legacy maps to a fixed scene; other names are looked up in the game's
                // environment list, and an unknown name or missing panel leaves the scene null so
                // nothing loads.
                _environmentScene = config.menuEnvironment == EnvironmentName.Legacy ? legacySceneName
                    : Resources.FindObjectsOfTypeAll<EnvironmentOverrideSettingsPanelController>().FirstOrDefault()
                        ?.GetField<EnvironmentsListSO, EnvironmentOverrideSettingsPanelController>("_allEnvironments").environmentInfos
                        .FirstOrDefault(x => x.environmentName == config.menuEnvironment)?.sceneInfo.sceneName;
                if (_environmentScene != null)
                {
                    SceneManager.LoadSceneAsync(_environmentScene, LoadSceneMode.Additive);
                }
            }

            // Coloured notes take the place of the hidden ones; more notes add copies of those shown.
            foreach (GameObject note in MenuNotes().Where(IsShown).ToList())
            {
                // Copies are taken into a list first because they join the same parent during the
                // loop. With moreNotes = 2 and coloredNotes off, two copies go at z + 1.5 and z +
                // 3.0; with coloredNotes on, i = 0 adds a colored note in the hidden note's place,
                // giving three.
                for (int i = 0; i <= config.moreNotes; i++)
                {
                    if (i == 0 && !config.coloredNotes)
                    {
                        continue;
                    }
                    GameObject copy = config.coloredNotes ? LoadAsset(Properties.Resources.custom_notes, "ColoredNote") : Instantiate(note);
                    copy.transform.SetParent(note.transform.parent, false);
                    copy.transform.localPosition = note.transform.localPosition + new Vector3(0f, 0f, 1.5f * i);
                    copy.SetActive(true);
                    _environmentObjects.Add(copy);
                }
            }
        }

        private static GameObject LoadAsset(byte[] bundleData, string assetName)
        {
            // The bundle is loaded per call and unloaded with false, so the new object keeps its
            // assets and the same data can be loaded again, as the colored-note loop does.
            AssetBundle bundle = AssetBundle.LoadFromMemory(bundleData);
            GameObject gameObject = Instantiate(bundle.LoadAsset<GameObject>(assetName));
            gameObject.name = assetName;
            bundle.Unload(false);
            return gameObject;
        }
    }
}
