/*
 * Follows Beat Saber's scene changes and exposes the game objects it finds as static properties,
 * raising static events at each stage. Unity's activeSceneChanged goes to OnActiveSceneChanged,
 * which sets the scene flags and runs OnInit, OnMenuSceneActive or OnGameSceneActive. OnInit hooks
 * the GameScenesManager transition events. The start of a transition raises the dismiss events;
 * the finish, after a menu activation, collects menu objects. The game scene waits one frame in a
 * coroutine, then OnGameSceneLoaded collects gameplay components, at once or when multiplayer
 * reaches Gameplay. All state is static and shared through one DontDestroyOnLoad instance that
 * TouchInstance creates; Update keeps the camera and VR input references current.
 */
using IPA.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using VRUIControls;
using Zenject;

namespace PelviVik
{
	public class BeatSaber : MonoBehaviour
	{
		/// <summary>
		/// The three scene names are compared with Scene.name in OnActiveSceneChanged and
		/// OnTransitionDidStart to decide which lifecycle step runs.
		/// </summary>
		private static readonly string _initSceneName = "PCInit";

		private static readonly string _menuSceneName = "MainMenu";

		private static readonly string _gameSceneName = "GameCore";

		/// <summary>
		/// OnMenuSceneActive sets this and OnTransitionDidFinish clears it, so the menu lookups run
		/// once per menu activation and not on every transition finish.
		/// </summary>
		private static bool _menuSceneActivated;

		private static GameScenesManager _gameScenesManager;

		private static MenuTransitionsHelper _menuTransitionsHelper;

		private static StandardLevelScenesTransitionSetupDataSO _standardLevelScenesTransitionSetupData;

		private static MissionLevelScenesTransitionSetupDataSO _missionLevelScenesTransitionSetupData;

		private static MultiplayerLevelScenesTransitionSetupDataSO _multiplayerLevelScenesTransitionSetupData;

		private static PlayerDataModel _playerDataModel;

		private static PlatformLeaderboardsModel _platformLeaderboardsModel;

		private static GameplayModifiersModelSO _gameplayModifiersModel;

		private static IPlatformUserModel _platformUserModel;

		/// <summary>
		/// Makes PrepareLevelCompletionResults keep only the first end state of a level;
		/// OnGameSceneActive resets it.
		/// </summary>
		private static bool _levelEndStateTypeCaptured;

		/// <summary>
		/// Guards OnLevelDidFinish so the setup-data callbacks raise levelDidFinishEvent at most
		/// once per level; OnGameSceneActive resets it.
		/// </summary>
		private static bool _levelFinished;

		/// <summary>
		/// The event system object last scanned by Update; the VR input lookups rerun only when
		/// EventSystem.current moves to a different object.
		/// </summary>
		private static GameObject _eventSystemGameObject;

		private static VRInputModule _vrInputModule;

		private static Libraries.HM.HMLib.VR.HapticPresetSO _clickHapticPreset;

		/// <summary>
		/// Bound by method name in Update to a PlayHapticFeedback method on the input module's
		/// haptic controller; it stays null until that binding succeeds.
		/// </summary>
		private static Action<XRNode, Libraries.HM.HMLib.VR.HapticPresetSO> _playHapticFeedback;

		private static VRPointer _vrPointer;

		private static VRController _leftVRController;

		private static VRController _rightVRController;

		/// <summary>
		/// Built lazily by lastSelectedVrController for whichever controller field VRPointer
		/// actually declares.
		/// </summary>
		private static FieldAccessor<VRPointer, VRController>.Accessor _lastSelectedVrControllerAccessor;

		private static IVRPlatformHelper _vrPlatformHelper;

		private static GameObject _menuCore;

		private static MenuPlayerController _menuPlayerController;

		private static Transform _headTransform;

		private static MultiplayerController _multiplayerController;

		private static GameObject _gameplayGameObject;

		private static PauseController _pauseController;

		private static PauseMenuManager _pauseMenuManager;

		private static PlayerTransforms _playerTransforms;

		private static AudioTimeSyncController _audioTimeSyncController;

		private static ScoreController _scoreController;

		private static ComboController _comboController;

		private static SaberManager _saberManager;

		/// <summary>
		/// Copied from SaberManager's _initData in OnGameSceneLoaded. If that field lookup fails,
		/// this and _oneSaberType keep the values from the previous level.
		/// </summary>
		private static bool _oneSaberMode;

		private static SaberType _oneSaberType;

		private static CuttingManager _cuttingManager;

		private static NoteCutCoreEffectsSpawner _noteCutCoreEffectsSpawner;

		private static NoteDebrisSpawner _noteDebrisSpawner;

		/// <summary>
		/// Both pool maps are read from the note debris spawner and returned as the live
		/// dictionaries, not copies.
		/// </summary>
		private static Dictionary<NoteData.GameplayType, NoteDebris.Pool> _poolForNoteGameplayType;

		private static Dictionary<NoteDebris, NoteDebris.Pool> _poolForNoteDebris;

		private static ColorManager _colorManager;

		private static BeatmapObjectManager _beatmapObjectManager;

		private static BeatmapObjectSpawnController _beatmapObjectSpawnController;

		private static BeatmapCallbacksController _beatmapCallbacksController;

		private static IReadonlyBeatmapData _beatmapData;

		private static NoteCutScoreSpawner _noteCutScoreSpawner;

		private static FlyingScoreSpawner _flyingScoreSpawner;

		private static MissedNoteEffectSpawner _missedNoteEffectSpawner;

		private static FlyingSpriteSpawner _flyingSpriteSpawner;

		private static CoreGameHUDController _coreGameHUDController;

		private static FlyingGameHUDRotation _flyingGameHUDRotation;

		private static GameEnergyUIPanel _gameEnergyUIPanel;

		/// <summary>
		/// True when DisableSubmission created a PracticeSettings, so OnGameSceneActive can take it
		/// back off on a restart.
		/// </summary>
		private static bool _practiceSettingsInjected;

		private static BeatSaber _instance;

		private static object _instanceLock = new object();

		/// <summary>
		/// Set in OnDestroy; after that, TouchInstance returns null instead of building a new
		/// instance.
		/// </summary>
		private static bool _destroyed;

		public static MenuTransitionsHelper menuTransitionsHelper
		{
			get
			{
				return _menuTransitionsHelper;
			}
		}

		public static PlayerDataModel playerDataModel
		{
			get
			{
				return _playerDataModel;
			}
		}

		public static GameplayModifiersModelSO gameplayModifiersModel
		{
			get
			{
				return _gameplayModifiersModel;
			}
		}

		public static IPlatformUserModel platformUserModel
		{
			get
			{
				return _platformUserModel;
			}
		}

		/// <summary>
		/// OnInit fills these four shader and material properties, and only while each is still
		/// null, so the first values found are kept.
		/// </summary>
		public static Shader fontGlowShader { get; private set; }

		public static Shader fontNoGlowShader { get; private set; }

		public static Material uiGlowMaterial { get; private set; }

		public static Material uiNoGlowMaterial { get; private set; }

		/// <summary>
		/// The three scene flags are set together from the incoming scene name, so at most one of
		/// them is true.
		/// </summary>
		public static bool inInit { get; private set; }

		public static bool inMenu { get; private set; }

		public static bool inGame { get; private set; }

		public static bool inPause { get; private set; }

		/// <summary>
		/// Set in OnGameSceneLoaded by looking for replay objects by name; OnLevelDidFinish clears
		/// it after the finish handlers run.
		/// </summary>
		public static bool inReplay { get; private set; }

		public static Camera mainCamera { get; private set; }

		public static GameLevel gameLevel { get; private set; }

		public static string gameMode { get; private set; }

		public static IPreviewBeatmapLevel previewBeatmapLevel { get; private set; }

		public static IDifficultyBeatmap difficultyBeatmap { get; private set; }

		public static GameplayModifiers gameplayModifiers { get; private set; }

		public static PracticeSettings practiceSettings { get; private set; }

		/// <summary>
		/// Holds the first end state reported for the level, before PrepareLevelCompletionResults
		/// may rewrite it.
		/// </summary>
		public static LevelCompletionResults.LevelEndStateType levelEndStateType { get; private set; }

		public static LevelCompletionResults levelCompletionResults { get; private set; }

		public static Libraries.HM.HMLib.VR.HapticPresetSO clickHapticPreset
		{
			get
			{
				return _clickHapticPreset;
			}
		}

		/// <summary>
		/// Does nothing until Update has bound _playHapticFeedback.
		/// </summary>
		public static void PlayHapticFeedback(XRNode node, Libraries.HM.HMLib.VR.HapticPresetSO hapticPreset)
		{
			if (_playHapticFeedback != null)
			{
				_playHapticFeedback(node, hapticPreset);
			}
		}

		public static VRPointer vrPointer
		{
			get
			{
				return _vrPointer;
			}
		}

		public static VRController leftVRController
		{
			get
			{
				return _leftVRController;
			}
		}

		public static VRController rightVRController
		{
			get
			{
				return _rightVRController;
			}
		}

		public static VRController lastSelectedVrController
		{
			get
			{
				if (_lastSelectedVrControllerAccessor == null)
				{
					// Uses the field _lastSelectedVrController when VRPointer declares it as a
					// non-public instance field, and otherwise falls back to _vrController. The
					// choice is made once and cached.
					_lastSelectedVrControllerAccessor = (typeof(VRPointer).GetField("_lastSelectedVrController", BindingFlags.Instance | BindingFlags.NonPublic) != null) ? FieldAccessor<VRPointer, VRController>.GetAccessor("_lastSelectedVrController") : FieldAccessor<VRPointer, VRController>.GetAccessor("_vrController");
				}
				// Returns null while no pointer has been found. The accessor takes the pointer by
				// ref, so it reads from the static field directly.
				return (vrPointer != null) ? _lastSelectedVrControllerAccessor(ref _vrPointer) : null;
			}
		}

		public static IVRPlatformHelper vrPlatformHelper
		{
			get
			{
				return _vrPlatformHelper;
			}
		}

		public static Transform headTransform
		{
			get
			{
				return _headTransform;
			}
		}

		public static GameObject gameplayGameObject
		{
			get
			{
				return _gameplayGameObject;
			}
		}

		public static PauseController pauseController
		{
			get
			{
				return _pauseController;
			}
		}

		public static PauseMenuManager pauseMenuManager
		{
			get
			{
				return _pauseMenuManager;
			}
		}

		public static PlayerTransforms playerTransforms
		{
			get
			{
				return _playerTransforms;
			}
		}

		public static AudioTimeSyncController audioTimeSyncController
		{
			get
			{
				return _audioTimeSyncController;
			}
		}

		public static ScoreController scoreController
		{
			get
			{
				return _scoreController;
			}
		}

		public static ComboController comboController
		{
			get
			{
				return _comboController;
			}
		}

		public static SaberManager saberManager
		{
			get
			{
				return _saberManager;
			}
		}

		public static bool oneSaberMode
		{
			get
			{
				return _oneSaberMode;
			}
		}

		public static SaberType oneSaberType
		{
			get
			{
				return _oneSaberType;
			}
		}

		public static CuttingManager cuttingManager
		{
			get
			{
				return _cuttingManager;
			}
		}

		public static Dictionary<NoteData.GameplayType, NoteDebris.Pool> poolForNoteGameplayType
		{
			get
			{
				return _poolForNoteGameplayType;
			}
		}

		public static Dictionary<NoteDebris, NoteDebris.Pool> poolForNoteDebris
		{
			get
			{
				return _poolForNoteDebris;
			}
		}

		public static ColorManager colorManager
		{
			get
			{
				return _colorManager;
			}
		}

		public static BeatmapObjectManager beatmapObjectManager
		{
			get
			{
				return _beatmapObjectManager;
			}
		}

		public static BeatmapObjectSpawnController beatmapObjectSpawnController
		{
			get
			{
				return _beatmapObjectSpawnController;
			}
		}

		public static IReadonlyBeatmapData beatmapData
		{
			get
			{
				return _beatmapData;
			}
		}

		public static NoteCutScoreSpawner noteCutScoreSpawner
		{
			get
			{
				return _noteCutScoreSpawner;
			}
		}

		public static FlyingScoreSpawner flyingScoreSpawner
		{
			get
			{
				return _flyingScoreSpawner;
			}
		}

		public static MissedNoteEffectSpawner missedNoteEffectSpawner
		{
			get
			{
				return _missedNoteEffectSpawner;
			}
		}

		public static FlyingSpriteSpawner flyingSpriteSpawner
		{
			get
			{
				return _flyingSpriteSpawner;
			}
		}

		public static CoreGameHUDController coreGameHUDController
		{
			get
			{
				return _coreGameHUDController;
			}
		}

		public static FlyingGameHUDRotation flyingGameHUDRotation
		{
			get
			{
				return _flyingGameHUDRotation;
			}
		}

		public static GameEnergyUIPanel gameEnergyUIPanel
		{
			get
			{
				return _gameEnergyUIPanel;
			}
		}

		public static bool submissionDisabled { get; private set; }

		public static List<string> submissionDisabledMods { get; private set; } = new List<string>();

		/// <summary>
		/// Marks the current level as not for submission and records each mod name once, so
		/// repeated calls from one mod add one entry. OnGameSceneActive resets both, so a call
		/// counts from that point until the next game scene becomes active.
		/// </summary>
		public static void DisableSubmission(string mod)
		{
			Logger.Debug("DisableSubmission: " + mod);
			submissionDisabled = true;
			if (!submissionDisabledMods.Contains(mod))
			{
				submissionDisabledMods.Add(mod);
			}
			// For a Standard level with no practice settings, installs an empty PracticeSettings
			// on the standard setup data and records that it did so.
			if (gameLevel == GameLevel.Standard)
			{
				if (_standardLevelScenesTransitionSetupData.practiceSettings == null)
				{
					_practiceSettingsInjected = true;
					_standardLevelScenesTransitionSetupData.practiceSettings = new PracticeSettings();
				}
			}
		}

		public static event Action destroyEvent;

		public static event Action menuSceneActiveEvent;

		public static event Action menuSceneLoadedEvent;

		public static event Action menuSceneDismissEvent;

		public static event Action gameSceneActiveEvent;

		public static event Action gameSceneLoadedEvent;

		public static event Action gameSceneDismissEvent;

		public static event Action didPauseEvent;

		public static event Action pauseDidResumeEvent;

		public static event Action pauseWillResumeEvent;

		public static event Action<LevelCompletionResults> levelDidFinishEvent;

		public static event Action mainCameraChangedEvent;

		public static BeatSaber instance
		{
			get
			{
				return TouchInstance();
			}
		}

		/// <summary>
		/// Creates the singleton lazily with a double-checked lock: the outer null test skips the
		/// lock once the instance exists, and the inner test stops two threads from both creating
		/// it.
		/// </summary>
		public static BeatSaber TouchInstance()
		{
			if (_instance == null)
			{
				if (_destroyed)
				{
					return null;
				}
				lock (_instanceLock)
				{
					if (_instance == null)
					{
						// The host GameObject is named after the plugin and kept across scene
						// loads, so the activeSceneChanged subscription outlives each scene.
						GameObject gameObject = new GameObject(Plugin.name);
						DontDestroyOnLoad(gameObject);
						_instance = gameObject.AddComponent<BeatSaber>();
					}
				}
			}
			return _instance;
		}

		/// <summary>
		/// Unlike instance, this never creates the object; it is false after destruction or before
		/// the first TouchInstance.
		/// </summary>
		public static bool isAvailable
		{
			get
			{
				if (!_destroyed)
				{
					return _instance != null;
				}
				return false;
			}
		}

		public static string gameVersion
		{
			get;
		} = UnityGame.GameVersion.ToString();

		/// <summary>
		/// Picks the Unity version string by comparing the game version to 1.29.4: below it gives
		/// the 2019 string, at or above it gives the 2021 string.
		/// </summary>
		public static string unityVersion
		{
			get;
		} = (UnityGame.GameVersion < new AlmostVersion("1.29.4")) ? "2019.4.28f1" : "2021.3.16f1";

		public void OnPluginConfigChanged()
		{
		}

		private void Awake()
		{
			Logger.Debug(base.name + ".Awake");
		}

		private void OnDestroy()
		{
			Logger.Debug(base.name + ".OnDestroy");
			// Marks destruction before notifying listeners, so a later TouchInstance call cannot
			// rebuild the singleton.
			_destroyed = true;
			destroyEvent?.Invoke();
		}

		private void OnEnable()
		{
			// Removing the handler before adding it keeps exactly one subscription when the
			// component is enabled more than once.
			SceneManager.activeSceneChanged -= OnActiveSceneChanged;
			SceneManager.activeSceneChanged += OnActiveSceneChanged;
		}

		private void OnDisable()
		{
			SceneManager.activeSceneChanged -= OnActiveSceneChanged;
		}

		private void OnActiveSceneChanged(Scene currentScene, Scene nextScene)
		{
			try
			{
				Logger.Debug("OnActiveSceneChanged: currentScene=" + currentScene.name + ", nextScene=" + nextScene.name);
				// Each flag is an exact match on the incoming scene name, and a handler runs only
				// when the previous active scene was a different one. A scene that becomes active
				// again right after itself triggers nothing.
				inInit = (nextScene.name == _initSceneName);
				inMenu = (nextScene.name == _menuSceneName);
				inGame = (nextScene.name == _gameSceneName);
				if (inGame && currentScene.name != _gameSceneName)
				{
					OnGameSceneActive();
				}
				if (inMenu && currentScene.name != _menuSceneName)
				{
					OnMenuSceneActive();
				}
				if (inInit && currentScene.name != _initSceneName)
				{
					OnInit();
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged instead of thrown back into Unity's scene-change callback.
				Logger.Critical(ex);
			}
		}

		private void OnInit()
		{
			Logger.Debug("OnInit");
			// The scene manager is looked up once; the null test keeps a later init pass from
			// hooking the transition events again.
			if (_gameScenesManager == null && GameObjects.InitializeComponent("ProjectContext(Clone)", ref _gameScenesManager, false, false, false))
			{
				_gameScenesManager.transitionDidStartEvent -= OnTransitionDidStart;
				_gameScenesManager.transitionDidStartEvent += OnTransitionDidStart;
				_gameScenesManager.transitionDidFinishEvent -= OnTransitionDidFinish;
				_gameScenesManager.transitionDidFinishEvent += OnTransitionDidFinish;
			}
			// The player data is looked up again on every init pass.
			GameObjects.InitializeComponent("PlayerDataModel(Clone)", ref _playerDataModel, false, false, false);
			if (fontGlowShader == null)
			{
				fontGlowShader = Shader.Find("TextMeshPro/Mobile/Distance Field");
			}
			if (fontNoGlowShader == null)
			{
				fontNoGlowShader = Shader.Find("TextMeshPro/Mobile/Distance Field Zero Alpha Write");
			}
			if (uiGlowMaterial == null)
			{
				uiGlowMaterial = Canvas.GetDefaultCanvasMaterial();
			}
			if (uiNoGlowMaterial == null)
			{
				// Uses the shader stored under the key PelviVik/UINoGlow in AssetLoader.shaders.
				uiNoGlowMaterial = new Material(AssetLoader.shaders["PelviVik/UINoGlow"]);
			}
		}

		private void OnMenuSceneActive()
		{
			Logger.Debug("OnMenuSceneActive");
			// The actual menu lookups wait for OnTransitionDidFinish, which checks this flag.
			_menuSceneActivated = true;
			menuSceneActiveEvent?.Invoke();
		}

		private void OnTransitionDidStart(float duration)
		{
			try
			{
				// At transition start the active scene is still the one being left, so its dismiss
				// event is raised.
				string name = SceneManager.GetActiveScene().name;
				if (name == _menuSceneName)
				{
					OnMenuSceneDismiss();
				}
				else if (name == _gameSceneName)
				{
					OnGameSceneDismiss();
				}
			}
			catch (Exception ex)
			{
				Logger.Critical(ex);
			}
		}

		private void OnMenuSceneDismiss()
		{
			Logger.Debug("OnMenuSceneDismiss");
			menuSceneDismissEvent?.Invoke();
		}

		private void OnGameSceneDismiss()
		{
			Logger.Debug("OnGameSceneDismiss");
			gameSceneDismissEvent?.Invoke();
		}

		private void OnTransitionDidFinish(ScenesTransitionSetupDataSO setupData, DiContainer container)
		{
			try
			{
				// The flag is cleared first, so later transition finishes skip this block until
				// the menu becomes active again, even if a lookup below throws.
				if (_menuSceneActivated)
				{
					_menuSceneActivated = false;
					// The modifiers model and user model are read from private fields of the
					// leaderboards model when it is found.
					if (GameObjects.InitializeComponent("PlatformLeaderboardsModel(Clone)", ref _platformLeaderboardsModel, false, false, false))
					{
						GameObjects.InitializeField(_platformLeaderboardsModel, "_gameplayModifiersModel", ref _gameplayModifiersModel, false);
						GameObjects.InitializeField(_platformLeaderboardsModel, "_platformUserModel", ref _platformUserModel, false);
					}
					// Reuses the cached helper while its GameObject still exists, and otherwise
					// searches for it again.
					if ((_menuTransitionsHelper != null && _menuTransitionsHelper.gameObject != null) || GameObjects.FindComponent("MenuTransitionsHelper", out _menuTransitionsHelper, false, false, false))
					{
						// Each setup data object has its finish handler removed and added again,
						// so repeated menu loads never double-subscribe.
						if (GameObjects.FindField(_menuTransitionsHelper, "_standardLevelScenesTransitionSetupData", out _standardLevelScenesTransitionSetupData, false))
						{
							_standardLevelScenesTransitionSetupData.didFinishEvent -= OnStandardLevelDidFinish;
							_standardLevelScenesTransitionSetupData.didFinishEvent += OnStandardLevelDidFinish;
						}
						if (GameObjects.FindField(_menuTransitionsHelper, "_missionLevelScenesTransitionSetupData", out _missionLevelScenesTransitionSetupData, false))
						{
							_missionLevelScenesTransitionSetupData.didFinishEvent -= OnMissionLevelDidFinish;
							_missionLevelScenesTransitionSetupData.didFinishEvent += OnMissionLevelDidFinish;
						}
						if (GameObjects.FindField(_menuTransitionsHelper, "_multiplayerLevelScenesTransitionSetupData", out _multiplayerLevelScenesTransitionSetupData, false))
						{
							_multiplayerLevelScenesTransitionSetupData.didFinishEvent -= OnMultiplayerLevelDidFinish;
							_multiplayerLevelScenesTransitionSetupData.didFinishEvent += OnMultiplayerLevelDidFinish;
						}
					}
					// Tries the full path under Wrapper first and falls back to a search by name.
					if (!GameObjects.InitializeGameObjectFullPath("Wrapper/MenuCore", ref _menuCore, false, false))
					{
						GameObjects.InitializeGameObject("MenuCore", ref _menuCore, false, false);
					}
					if (GameObjects.InitializeComponentInChildren(_menuCore, ref _menuPlayerController, false, false, false))
					{
						// The menu head transform is kept here until OnGameSceneLoaded replaces it
						// with the one from PlayerTransforms.
						GameObjects.FindField(_menuPlayerController, "_headTransform", out _headTransform, false);
					}
					OnMenuSceneLoaded();
				}
			}
			catch (Exception ex)
			{
				Logger.Critical(ex);
			}
		}

		private void OnMenuSceneLoaded()
		{
			Logger.Debug("OnMenuSceneLoaded");
			try
			{
				menuSceneLoadedEvent?.Invoke();
			}
			catch (Exception ex)
			{
				Logger.Critical(ex);
			}
		}

		private void OnGameSceneActive()
		{
			Logger.Debug("OnGameSceneActive");
			// Per-level state is reset here, before the coroutine waits a frame and before any
			// gameplay lookup.
			_levelEndStateTypeCaptured = false;
			_levelFinished = false;
			submissionDisabled = false;
			submissionDisabledMods.Clear();
			if (_practiceSettingsInjected)
			{
				_practiceSettingsInjected = false;
				// The injected practice settings are removed only when the last finished level was
				// a Standard level that ended with Restart and the settings are still present.
				if (gameLevel == GameLevel.Standard && levelCompletionResults?.levelEndAction == LevelCompletionResults.LevelEndAction.Restart && _standardLevelScenesTransitionSetupData != null && _standardLevelScenesTransitionSetupData.practiceSettings != null)
				{
					_standardLevelScenesTransitionSetupData.practiceSettings = null;
				}
			}
			base.StartCoroutine(WaitForGameScene());
		}

		/// <summary>
		/// Packs the modifiers into bit fields. Energy type takes bits 0 to 3, obstacle type bits 8
		/// to 11 and song speed bits 18 to 21; each flag sets one bit from 6 to 26. For example,
		/// instaFail with song speed 1 gives 64 plus 1 shifted left 18 (262144), which is 262208.
		/// Null modifiers give 0. The result is used only in the OnLevelInit log line.
		/// </summary>
		private static int GetModifierFlags(GameplayModifiers modifiers)
		{
			int flags = 0;
			if (modifiers != null)
			{
				flags |= ((int)modifiers.energyType & 15);
				flags |= (modifiers.instaFail ? 64 : 0);
				flags |= (modifiers.failOnSaberClash ? 128 : 0);
				flags |= (((int)modifiers.enabledObstacleType & 15) << 8);
				flags |= (modifiers.noBombs ? 8192 : 0);
				flags |= (modifiers.noArrows ? 4194304 : 0);
				flags |= (modifiers.noFailOn0Energy ? 8388608 : 0);
				flags |= (modifiers.zenMode ? 33554432 : 0);
				flags |= (modifiers.ghostNotes ? 131072 : 0);
				flags |= (((int)modifiers.songSpeed & 15) << 18);
				flags |= (modifiers.disappearingArrows ? 65536 : 0);
				flags |= (modifiers.fastNotes ? 16384 : 0);
				flags |= (modifiers.strictAngles ? 32768 : 0);
				flags |= (modifiers.proMode ? 16777216 : 0);
				flags |= (modifiers.smallCubes ? 67108864 : 0);
			}
			return flags;
		}

		internal static void OnLevelInit(ScenesTransitionSetupDataSO setupData, string mode, IPreviewBeatmapLevel previewLevel, IDifficultyBeatmap beatmap, GameplayModifiers modifiers, PracticeSettings practice)
		{
			// The level kind comes from the runtime type of the setup data; any other type gives
			// GameLevel.None, which later skips every gameplay lookup switch case.
			if (setupData is StandardLevelScenesTransitionSetupDataSO)
			{
				gameLevel = GameLevel.Standard;
			}
			else if (setupData is MissionLevelScenesTransitionSetupDataSO)
			{
				gameLevel = GameLevel.Mission;
			}
			else if (setupData is MultiplayerLevelScenesTransitionSetupDataSO)
			{
				gameLevel = GameLevel.Multiplayer;
			}
			else if (setupData is TutorialScenesTransitionSetupDataSO)
			{
				gameLevel = GameLevel.Tutorial;
			}
			else
			{
				gameLevel = GameLevel.None;
			}
			gameMode = mode;
			previewBeatmapLevel = previewLevel;
			difficultyBeatmap = beatmap;
			gameplayModifiers = modifiers;
			practiceSettings = practice;
			// The null-conditional reads let a null beatmap log empty values instead of throwing.
			Logger.Debug($"OnLevelInit: level={gameLevel}, gameMode={mode}, songName={beatmap?.level.songName}, beatmapCharacteristic={beatmap?.parentDifficultyBeatmapSet.beatmapCharacteristic.serializedName}, difficulty={beatmap?.difficulty.SerializedName()}, levelID={beatmap?.level.levelID}, gameplayModifiers={GetModifierFlags(modifiers)}, practiceSettings={practice}");
		}

		private IEnumerator WaitForGameScene()
		{
			// Waiting until the end of the frame lets the lookups below run after the frame in
			// which the game scene became active.
			yield return new WaitForEndOfFrame();
			// The multiplayer controller is kept only for multiplayer levels where it is found; in
			// every other case it is set to null.
			if (gameLevel != GameLevel.Multiplayer || !GameObjects.FindComponent("MultiplayerController", out _multiplayerController, false, false, true))
			{
				_multiplayerController = null;
			}
			if (_multiplayerController != null)
			{
				// If the found controller has no GameObject, the subscription is undone and the
				// level is treated like single player.
				_multiplayerController.stateChangedEvent += OnMultiplayerControllerStateChanged;
				if (_multiplayerController.gameObject == null)
				{
					_multiplayerController.stateChangedEvent -= OnMultiplayerControllerStateChanged;
					_multiplayerController = null;
				}
			}
			try
			{
				gameSceneActiveEvent?.Invoke();
			}
			catch (Exception ex)
			{
				Logger.Critical(ex);
			}
			finally
			{
				// Runs in finally, so gameplay objects are still collected after a throwing active
				// handler. Multiplayer waits for the Gameplay state instead.
				if (_multiplayerController == null)
				{
					OnGameSceneLoaded();
				}
			}
		}

		private void OnMultiplayerControllerStateChanged(MultiplayerController.State state)
		{
			try
			{
				Logger.Debug($"OnMultiplayerControllerStateChanged: state={state}");
				// The handler unsubscribes itself, so OnGameSceneLoaded runs once for the first
				// Gameplay state.
				if (state == MultiplayerController.State.Gameplay)
				{
					_multiplayerController.stateChangedEvent -= OnMultiplayerControllerStateChanged;
					OnGameSceneLoaded();
				}
			}
			catch (Exception ex)
			{
				Logger.Critical(ex);
			}
		}

		private void OnGameSceneLoaded()
		{
			Logger.Debug("OnGameSceneLoaded");
			// Each level kind has its own root object. The Wrapper path is tried first and a name
			// search is the fallback; for GameLevel.None the root keeps its previous value.
			switch (gameLevel)
			{
			case GameLevel.Standard:
				if (!GameObjects.InitializeGameObject("Wrapper/StandardGameplay", ref _gameplayGameObject, false, false))
				{
					GameObjects.FindGameObject("StandardGameplay", out _gameplayGameObject, false, false);
				}
				break;
			case GameLevel.Multiplayer:
				if (!GameObjects.InitializeGameObjectFullPath("MultiplayerLocalActivePlayerController(Clone)", ref _gameplayGameObject, false, false))
				{
					GameObjects.FindGameObject("MultiplayerLocalActivePlayerController(Clone)", out _gameplayGameObject, false, false);
				}
				break;
			case GameLevel.Mission:
				if (!GameObjects.InitializeGameObject("Wrapper/MissionGameplay", ref _gameplayGameObject, false, false))
				{
					GameObjects.FindGameObject("MissionGameplay", out _gameplayGameObject, false, false);
				}
				break;
			case GameLevel.Tutorial:
				if (!GameObjects.InitializeGameObject("Wrapper/TutorialGameplay", ref _gameplayGameObject, false, false))
				{
					GameObjects.FindGameObject("TutorialGameplay", out _gameplayGameObject, false, false);
				}
				break;
			}
			// Pause hooks are attached for Standard, Mission and Tutorial levels only, never for
			// Multiplayer.
			if ((gameLevel == GameLevel.Standard || gameLevel == GameLevel.Mission || gameLevel == GameLevel.Tutorial) && GameObjects.InitializeComponentInChildren(_gameplayGameObject, ref _pauseController, false, false, false))
			{
				_pauseController.didPauseEvent -= OnPause;
				_pauseController.didPauseEvent += OnPause;
				_pauseController.didResumeEvent -= OnPauseResume;
				_pauseController.didResumeEvent += OnPauseResume;
				if (GameObjects.FindField(_pauseController, "_pauseMenuManager", out _pauseMenuManager, false))
				{
					_pauseMenuManager.didPressContinueButtonEvent -= OnPauseWillResume;
					_pauseMenuManager.didPressContinueButtonEvent += OnPauseWillResume;
				}
			}
			// When found, this head transform replaces the one taken from the menu player
			// controller.
			if (GameObjects.InitializeComponentInChildren(_gameplayGameObject, ref _playerTransforms, false, false, false))
			{
				GameObjects.FindField(_playerTransforms, "_headTransform", out _headTransform, false);
			}
			GameObjects.InitializeComponentInChildren(_gameplayGameObject, ref _audioTimeSyncController, false, false, false);
			GameObjects.InitializeComponentInChildren(_gameplayGameObject, ref _scoreController, false, false, false);
			GameObjects.InitializeComponentInChildren(_gameplayGameObject, ref _comboController, false, false, false);
			if (GameObjects.InitializeComponentInChildren(_gameplayGameObject, ref _saberManager, false, false, false))
			{
				SaberManager.InitData initData;
				// Saber mode is copied out of the manager's _initData field, not read live.
				if (GameObjects.FindField(_saberManager, "_initData", out initData, false))
				{
					_oneSaberMode = initData.oneSaberMode;
					_oneSaberType = initData.oneSaberType;
				}
			}
			GameObjects.InitializeComponentInChildren(_gameplayGameObject, ref _cuttingManager, false, false, false);
			if (GameObjects.InitializeComponentInChildren(_gameplayGameObject, ref _noteCutCoreEffectsSpawner, false, false, false))
			{
				if (GameObjects.FindField(_noteCutCoreEffectsSpawner, "_noteDebrisSpawner", out _noteDebrisSpawner, false))
				{
					GameObjects.FindField(_noteDebrisSpawner, "_poolForNoteGameplayType", out _poolForNoteGameplayType, false);
					GameObjects.FindField(_noteDebrisSpawner, "_poolForNoteDebris", out _poolForNoteDebris, false);
				}
				GameObjects.FindField(_noteCutCoreEffectsSpawner, "_colorManager", out _colorManager, false);
				GameObjects.FindField(_noteCutCoreEffectsSpawner, "_beatmapObjectManager", out _beatmapObjectManager, false);
			}
			if (GameObjects.InitializeComponentInChildren(_gameplayGameObject, ref _beatmapObjectSpawnController, false, false, false))
			{
				if (GameObjects.FindField(_beatmapObjectSpawnController, "_beatmapCallbacksController", out _beatmapCallbacksController, false))
				{
					GameObjects.FindField(_beatmapCallbacksController, "_beatmapData", out _beatmapData, false);
				}
			}
			// The HUD components are looked up only when the player's settings hide texts and HUDs
			// or zen mode is on.
			if (_playerDataModel?.playerData.playerSpecificSettings.noTextsAndHuds == true || gameplayModifiers?.zenMode == true)
			{
				GameObjects.InitializeComponentInChildrenFullPath("Environment", ref _coreGameHUDController, true, false, false);
				GameObjects.InitializeComponentInChildrenFullPath("Environment", ref _flyingGameHUDRotation, true, true, true);
				GameObjects.InitializeComponentInChildrenFullPath("Environment", ref _gameEnergyUIPanel, true, false, false);
			}
			// The flying score spawner is read only when the note cut score spawner was found.
			GameObjects.InitializeComponentFullPath("NoteCutScoreSpawner(Clone)", ref _noteCutScoreSpawner, false, false, false);
			if (_noteCutScoreSpawner != null)
			{
				GameObjects.InitializeField(_noteCutScoreSpawner, "_flyingScoreSpawner", ref _flyingScoreSpawner, false);
			}
			GameObjects.InitializeComponentFullPath("MissedNoteEffectSpawner(Clone)", ref _missedNoteEffectSpawner, true, false, false);
			// The flying sprite spawner is searched under the MissedNoteEffectSpawner(Clone)
			// object.
			GameObjects.InitializeComponentInChildren("MissedNoteEffectSpawner(Clone)", ref _flyingSpriteSpawner, false, false, false);
			// A replay is assumed when either replay UI object exists in the scene.
			inReplay = GameObject.Find("InGameReplayUI") != null || GameObject.Find("ReplayerViewCamera") != null;
			try
			{
				gameSceneLoadedEvent?.Invoke();
			}
			catch (Exception ex)
			{
				Logger.Critical(ex);
			}
		}

		/// <summary>
		/// Also called directly by other code in the assembly; it sets inPause before listeners
		/// run, so they see the new state.
		/// </summary>
		internal static void OnPause()
		{
			Logger.Debug("OnPause");
			inPause = true;
			try
			{
				didPauseEvent?.Invoke();
			}
			catch (Exception ex)
			{
				Logger.Critical(ex);
			}
		}

		internal static void OnPauseResume()
		{
			Logger.Debug("OnPauseResume");
			inPause = false;
			try
			{
				pauseDidResumeEvent?.Invoke();
			}
			catch (Exception ex)
			{
				Logger.Critical(ex);
			}
		}

		internal static void OnPauseWillResume()
		{
			Logger.Debug("OnPauseWillResume");
			pauseWillResumeEvent?.Invoke();
		}

		/// <summary>
		/// Records the first end state, then, if submission is disabled, rewrites the results
		/// through Reflection.SetField by field name. A Cleared level becomes Failed, and positive
		/// scores are negated: a modifiedScore of 1200 becomes -1200. Zero and negative scores are
		/// left as they are.
		/// </summary>
		internal static void PrepareLevelCompletionResults(ref LevelCompletionResults results)
		{
			Logger.Debug($"PrepareLevelCompletionResults: {results.levelEndStateType}, {results.levelEndAction}");
			if (!_levelEndStateTypeCaptured)
			{
				_levelEndStateTypeCaptured = true;
				levelEndStateType = results.levelEndStateType;
			}
			if (submissionDisabled)
			{
				if (results.levelEndStateType == LevelCompletionResults.LevelEndStateType.Cleared)
				{
					Logger.Debug("SubmissionDisabled");
					Reflection.SetField(results, "levelEndStateType", LevelCompletionResults.LevelEndStateType.Failed);
				}
				if (results.modifiedScore > 0)
				{
					Reflection.SetField(results, "modifiedScore", -1 * results.modifiedScore);
				}
				if (results.multipliedScore > 0)
				{
					Reflection.SetField(results, "multipliedScore", -1 * results.multipliedScore);
				}
			}
		}

		/// <summary>
		/// The three finish callbacks unwrap their own result types to the common
		/// LevelCompletionResults, so one code path handles every level kind.
		/// </summary>
		private void OnStandardLevelDidFinish(StandardLevelScenesTransitionSetupDataSO setupData, LevelCompletionResults results)
		{
			OnLevelDidFinish(results);
		}

		private void OnMissionLevelDidFinish(MissionLevelScenesTransitionSetupDataSO setupData, MissionCompletionResults results)
		{
			OnLevelDidFinish(results.levelCompletionResults);
		}

		private void OnMultiplayerLevelDidFinish(MultiplayerLevelScenesTransitionSetupDataSO setupData, MultiplayerResultsData results)
		{
			OnLevelDidFinish(results.localPlayerResultData.multiplayerLevelCompletionResults.levelCompletionResults);
		}

		private void OnLevelDidFinish(LevelCompletionResults results)
		{
			if (!_levelFinished)
			{
				_levelFinished = true;
				// A level that ends while paused first raises the will-resume and did-resume
				// events, so listeners see the pause end before the finish.
				if (inPause)
				{
					OnPauseWillResume();
					OnPauseResume();
				}
				Logger.Debug($"OnLevelDidFinish: levelEndStateType={results?.levelEndStateType}, levelEndAction={results?.levelEndAction}");
				// Stored before the event so handlers can read it, and kept for
				// OnGameSceneActive's restart check on the next level.
				levelCompletionResults = results;
				try
				{
					levelDidFinishEvent?.Invoke(results);
				}
				catch (Exception ex)
				{
					Logger.Critical(ex);
				}
				if (inReplay)
				{
					inReplay = false;
				}
			}
		}

		private void Update()
		{
			// The main camera is read again whenever the cached one is missing or inactive, and
			// mainCameraChangedEvent fires after each such read.
			if (mainCamera == null || !mainCamera.isActiveAndEnabled)
			{
				mainCamera = Camera.main;
				try
				{
					mainCameraChangedEvent?.Invoke();
				}
				catch (Exception ex)
				{
					Logger.Critical(ex);
				}
			}
			// With no event system, the cached object is cleared, so the next event system that
			// appears is scanned in full.
			if (EventSystem.current == null)
			{
				_eventSystemGameObject = null;
				return;
			}
			if (EventSystem.current.gameObject == _eventSystemGameObject)
			{
				return;
			}
			_eventSystemGameObject = EventSystem.current.gameObject;
			// From the input module, it reads the click rumble preset and binds the haptic method
			// once. The controller is looked for under _hapticFeedbackManager first and
			// _hapticFeedbackController second.
			if (GameObjects.InitializeComponent(_eventSystemGameObject, ref _vrInputModule, false, false, false))
			{
				GameObjects.InitializeField(_vrInputModule, "_rumblePreset", ref _clickHapticPreset, false);
				if (_playHapticFeedback == null)
				{
					object hapticFeedbackController;
					if (!GameObjects.FindField<object>(_vrInputModule, "_hapticFeedbackManager", out hapticFeedbackController, true))
					{
						GameObjects.FindField<object>(_vrInputModule, "_hapticFeedbackController", out hapticFeedbackController, false);
					}
					if (hapticFeedbackController != null)
					{
						GameObjects.InitializeMethod(hapticFeedbackController, "PlayHapticFeedback", ref _playHapticFeedback, false);
					}
				}
			}
			// Reads both VR controllers from the pointer. The platform helper comes from the right
			// controller, or from the left one if the right has none.
			if (GameObjects.InitializeComponent(_eventSystemGameObject, ref _vrPointer, true, false, false))
			{
				GameObjects.InitializeField(_vrPointer, "_leftVRController", ref _leftVRController, false);
				GameObjects.InitializeField(_vrPointer, "_rightVRController", ref _rightVRController, false);
				if (_rightVRController != null)
				{
					GameObjects.FindField(_rightVRController, "_vrPlatformHelper", out _vrPlatformHelper, false);
					if (_vrPlatformHelper == null && _leftVRController != null)
					{
						GameObjects.FindField(_leftVRController, "_vrPlatformHelper", out _vrPlatformHelper, false);
					}
				}
			}
		}

		public BeatSaber()
		{
		}
	}
}
