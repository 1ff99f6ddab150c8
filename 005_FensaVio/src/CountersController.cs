/*
 * Keeps one persistent controller that follows scene changes, gathers rating data for the map
 * picked in the main menu, and sets up the in-game counters and built-in HUD when a game scene
 * loads. Awake claims the static instance and starts async loads of the song details data and the
 * user id, while OnEnable subscribes to scene changes. Entering the main menu subscribes
 * OnTransitionDidStart to the scene manager's transition event, which reads the selected
 * difficulty into hash, difficulty, characteristic and mapKey and fills stars and ranked flags
 * from the available rating source. On the GameCore scene a coroutine waits briefly, spawns the
 * configured counter objects, hides or moves built-in HUD parts, and can start a loop that
 * recolors the combo, multiplier and rank texts ten times a second.
 */
using HMUI;
using IPA.Loader;
using IPA.Utilities;
using FensaVio;
using FensaVio.HarmonyPatches;
using SongDetailsCache;
using SongDetailsCache.Structs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// State is exposed through the static instance property, which NeedsScoreSaberUpdate and
/// NeedsBeatLeaderUpdate read; any later copy destroys itself in Awake.
/// </summary>
internal class CountersController : MonoBehaviour
{
    /// <summary>
    /// Backing field of instance. It is null until the first Awake and is set back to null only by
    /// OnDestroy of that same object.
    /// </summary>
    internal static CountersController _instance;

    public static CountersController instance
    {
        get { return _instance; }
        private set { _instance = value; }
    }

    /// <summary>
    /// Set in OnTransitionDidStart and can become null there when the level selection controller or
    /// its selection is missing.
    /// </summary>
    public IDifficultyBeatmap selectedDifficultyBeatmap { get; private set; }
    /// <summary>
    /// Third underscore-separated part of a custom level id, or empty for non-custom levels and ids
    /// with fewer than three parts.
    /// </summary>
    public string hash { get; private set; }
    public string difficulty { get; private set; }
    public string characteristic { get; private set; }
    /// <summary>
    /// Built as hash, difficulty and characteristic joined by commas, such as
    /// "h,expertplus,standard", and only for the standard characteristic. It is the key into
    /// LeaderboardMapConstructor.cache.
    /// </summary>
    public string mapKey { get; private set; }
    public float starRating { get; private set; }
    public bool isScoreSaberRanked { get; private set; }
    /// <summary>
    /// Raw status from BeatLeaderHelper.GetRatings; only the value 3 makes isBeatLeaderRanked true.
    /// </summary>
    private int beatLeaderStatus { get; set; }
    public bool isBeatLeaderRanked => beatLeaderStatus == 3;
    public float beatLeaderStars { get; private set; }
    public float accRating { get; private set; }
    public float passRating { get; private set; }
    public float techRating { get; private set; }
    public bool timing { get; private set; }
    /// <summary>
    /// Cleared before each BeatLeader modifier lookup and set true once a matching DiffInfo has
    /// been applied.
    /// </summary>
    public bool hasModifierValues { get; private set; }
    public ModifiersMap modifiersMap { get; private set; }
    public ModifiersRating modifierRatings { get; private set; }
    /// <summary>
    /// Comma-joined localized modifier names built by GetModifiersString, or empty.
    /// </summary>
    public string modifiersString { get; private set; }
    public string leaderboardId { get; private set; } = "";
    public bool usingAllModifiers { get; private set; }

    private Dictionary<string, float> playersPP => ScoresTableShowScores.playersPP;

    /// <summary>
    /// Held as object and cast to SongDetails only where it is read. It stays null until the
    /// awaited Init has completed.
    /// </summary>
    private object _songDetails;
    /// <summary>
    /// Makes OnMainMenuLoaded run once per boot sequence; PCInit and ShaderWarmup reset it.
    /// </summary>
    private bool _mainMenuInitialized;
    /// <summary>
    /// Handle to the running map info request, so that starting a new lookup can stop the previous
    /// one.
    /// </summary>
    private Coroutine _getMapInfoCoroutine;

    private GameObject _comboPanel;
    private CurvedTextMeshPro _comboText;
    private CurvedTextMeshPro _comboNumText;
    private ImageView _comboLine0;
    private ImageView _comboLine1;
    private GameObject _scoreCanvas;
    private GameObject _immediateRankObject;
    private CurvedTextMeshPro _immediateRankText;
    private GameObject _multiplierCanvas;
    private ImageView _multiplierFGCircle;
    private ImageView _multiplierBGCircle;
    private CurvedTextMeshPro _multiplierXText;
    private CurvedTextMeshPro _multiplierNumText;
    private GameObject _songProgressCanvas;
    private GameObject _energyPanel;
    /// <summary>
    /// These colors are captured after HUD setup so that the color loop can restore the built-in
    /// look.
    /// </summary>
    private Color _comboTextColor;
    private Color _multiplierFGColor;
    private Color _multiplierBGColor;
    private Color _comboGlowColor;
    private Color _multiplierGlowColor;

    /// <summary>
    /// Map info responses keyed by map hash. Entries are added here and never removed, so a map
    /// fetched once is served from memory afterwards.
    /// </summary>
    private readonly Dictionary<string, List<DiffInfo>> _mapInfos = new Dictionary<string, List<DiffInfo>>();
    protected static readonly float glowAlpha = 0.75f;

    /// <summary>
    /// Starts a load only when the SongDetailsCache plugin is enabled and nothing has been stored
    /// yet.
    /// </summary>
    private void InitSongDetails()
    {
        if (IsSongDetailsCacheInstalled() && _songDetails == null)
        {
            LoadSongDetails();
        }
    }

    /// <summary>
    /// The caller does not wait on this. Until Init finishes, IsSongDetailsLoaded is false and
    /// OnTransitionDidStart falls back to SongDataCore if that plugin is installed.
    /// </summary>
    private async void LoadSongDetails()
    {
        _songDetails = await SongDetails.Init();
    }

    private bool IsSongDetailsLoaded()
    {
        return _songDetails != null;
    }

    private bool IsSongDetailsCacheInstalled()
    {
        // Matches the exact plugin name among enabled plugins only; a disabled plugin counts as
        // absent.
        return PluginManager.EnabledPlugins.Any(x => x.Name == "SongDetailsCache");
    }

    private bool IsSongDataCoreInstalled()
    {
        return PluginManager.EnabledPlugins.Any(x => x.Name == "SongDataCore");
    }

    internal static bool IsBeatLeaderInstalled()
    {
        return PluginManager.EnabledPlugins.Any(x => x.Name == "BeatLeader");
    }

    internal static bool IsScoreSaberInstalled()
    {
        return PluginManager.EnabledPlugins.Any(x => x.Name == "ScoreSaber");
    }

    /// <summary>
    /// True when ScoreSaber is enabled and a map key exists, which happens only after a
    /// standard-characteristic selection.
    /// </summary>
    internal static bool NeedsScoreSaberUpdate()
    {
        return IsScoreSaberInstalled() && !string.IsNullOrEmpty(instance?.mapKey);
    }

    internal static bool NeedsBeatLeaderUpdate()
    {
        return BeatLeaderHelper.isAvailable && instance?.selectedDifficultyBeatmap != null;
    }

    /// <summary>
    /// The instance is assigned before the await, so a duplicate created meanwhile already sees it
    /// and destroys itself. The user id arrives later and becomes an empty string when no user info
    /// comes back.
    /// </summary>
    private async void Awake()
    {
        if (instance != null)
        {
            Plugin.LogDebug("Instance of " + GetType().Name + " already exists, destroying.");
            // Destroys this component immediately; the check happens before DontDestroyOnLoad, so
            // the duplicate never registers.
            DestroyImmediate(this);
            return;
        }
        DontDestroyOnLoad(this);
        instance = this;
        Plugin.LogDebug(name + ": Awake()");
        StartupHelper.Initialize();
        InitSongDetails();
        UserInfo userInfo = await BS_Utils.Gameplay.GetUserInfo.GetUserAsync();
        ScoresTableShowScores.userId = userInfo?.platformUserId ?? "";
        Plugin.LogDebug("userId=" + ScoresTableShowScores.userId);
    }

    private void OnDestroy()
    {
        Plugin.LogDebug(name + ": OnDestroy()");
        // Guarded so that a destroyed duplicate does not clear the live instance.
        if (instance == this)
        {
            instance = null;
        }
    }

    private void OnEnable()
    {
        // Removing before adding keeps a single subscription when OnEnable runs more than once.
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private void OnDisable()
    {
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        if (BeatSaberObjects.gameScenesManager != null)
        {
            BeatSaberObjects.gameScenesManager.transitionDidStartEvent -= OnTransitionDidStart;
        }
    }

    private void OnActiveSceneChanged(Scene previousScene, Scene nextScene)
    {
        // These boot scenes reset the flag, so the next MainMenu after a restart subscribes to the
        // transition event again.
        if (nextScene.name == "PCInit" || nextScene.name == "ShaderWarmup")
        {
            _mainMenuInitialized = false;
            return;
        }
        if (nextScene.name == "MainMenu")
        {
            if (!_mainMenuInitialized)
            {
                OnMainMenuLoaded();
                _mainMenuInitialized = true;
            }
        }
        else if (nextScene.name == "GameCore")
        {
            // Runs on every GameCore load, unlike the once-only main menu setup.
            OnGameSceneLoaded();
        }
    }

    private void OnMainMenuLoaded()
    {
        // Same remove-then-add pattern, so repeated main menu setups never stack handlers.
        BeatSaberObjects.gameScenesManager.transitionDidStartEvent -= OnTransitionDidStart;
        BeatSaberObjects.gameScenesManager.transitionDidStartEvent += OnTransitionDidStart;
        // The activity client singleton is created only when the activity counter is on and the
        // YurFit service manager is not enabled.
        if (PluginConfig.instance.activityCounter && !YurFitCoreServiceManager.enabled)
        {
            PersistentSingleton<YurFitClient>.TouchInstance();
        }
    }

    /// <summary>
    /// Compares the lower-cased difficulty enum name with the lower-cased mapDifficulty. When the
    /// hash is found but no difficulty matches, nothing is logged and the zero stars and false flag
    /// set by the caller stay.
    /// </summary>
    private void LoadFromSongDetailsCache(string mapHash, string mapDifficulty)
    {
        SongDetails songDetails = _songDetails as SongDetails;
        if (songDetails != null && songDetails.songs.FindByHash(mapHash, out Song song))
        {
            foreach (SongDifficulty songDifficulty in song.difficulties)
            {
                if (songDifficulty.difficulty.ToString().ToLower() == mapDifficulty)
                {
                    starRating = songDifficulty.stars;
                    isScoreSaberRanked = songDifficulty.ranked;
                    Plugin.LogDebug(string.Format("SongDetailsCache: ranked={0}, stars={1}, modifiers={2}", isScoreSaberRanked, starRating, modifiersString));
                    return;
                }
            }
        }
        else
        {
            Plugin.LogDebug("SongDetailsCache: " + mapHash + " not found");
        }
    }

    /// <summary>
    /// Fills stars and the ScoreSaber ranked flag from SongDataCore data. Entries with zero stars
    /// never match, so such a map keeps the caller's defaults.
    /// </summary>
    private void LoadFromSongDataCore(string mapHash, string mapDifficulty)
    {
        if (SongDataCore.Plugin.Songs.IsDataAvailable())
        {
            if (SongDataCore.Plugin.Songs.Data.Songs.TryGetValue(mapHash, out SongDataCore.BeatStar.BeatStarSong song))
            {
                // SongDataCore difficulty names use a plus sign, so "expertplus" becomes "expert+"
                // before comparing.
                mapDifficulty = mapDifficulty.Replace("plus", "+");
                for (int i = 0; i < song.diffs.Count; i++)
                {
                    if (song.diffs[i].diff.ToLower() == mapDifficulty && song.diffs[i].star > 0d)
                    {
                        starRating = (float)song.diffs[i].star;
                        // Ranked means stars strictly between 0 and 15; for example, 7.2 stars
                        // gives true and 15 gives false.
                        isScoreSaberRanked = song.diffs[i].star > 0d && song.diffs[i].star < 15d;
                        Plugin.LogDebug(string.Format("SongDataCore: ranked={0}, stars={1}, modifiers={2}", isScoreSaberRanked, starRating, modifiersString));
                        return;
                    }
                }
            }
        }
        else
        {
            Plugin.LogDebug("SongDataCore not available");
        }
    }

    /// <summary>
    /// Overwrites stars and the ranked flag with the cached (ranked, stars) pair for mapKey. When
    /// no entry exists, the values from SongDetailsCache or SongDataCore stay.
    /// </summary>
    internal void UpdateScoreSaber()
    {
        if (LeaderboardMapConstructor.cache.ContainsKey(mapKey))
        {
            (bool, float) entry = LeaderboardMapConstructor.cache[mapKey];
            isScoreSaberRanked = entry.Item1;
            starRating = entry.Item2;
            Plugin.LogDebug(string.Format("ScoreSaber: ranked={0}, stars={1}, modifiers={2}", isScoreSaberRanked, starRating, modifiersString));
            return;
        }
        Plugin.LogDebug("ScoreSaber: ranked status not found");
    }

    /// <summary>
    /// Any earlier request is stopped first, so its callback cannot later apply another map's
    /// values. A hash seen before is applied at once from _mapInfos; otherwise a coroutine fetches
    /// the map info.
    /// </summary>
    private void GetModifiersRating(string mapHash, string mapDifficulty, string mapCharacteristic)
    {
        if (_getMapInfoCoroutine != null)
        {
            StopCoroutine(_getMapInfoCoroutine);
        }
        if (_mapInfos.ContainsKey(mapHash))
        {
            ApplyModifiersRating(_mapInfos[mapHash], mapDifficulty, mapCharacteristic);
            return;
        }
        _getMapInfoCoroutine = StartCoroutine(ModifiersRatingClient.GetMapInfo(mapHash, (MapInfoResponse response) =>
        {
            Plugin.LogDebug("GetModifiersRating succeeded");
            // Stores the whole difficulty list under the hash, so other difficulties of the same
            // map need no new request.
            _mapInfos[mapHash] = response.difficulties;
            ApplyModifiersRating(response.difficulties, mapDifficulty, mapCharacteristic);
        }, OnGetModifiersRatingFailed));
    }

    /// <summary>
    /// Scans the list in order and takes the first entry whose difficulty and mode both match.
    /// </summary>
    private void ApplyModifiersRating(List<DiffInfo> diffInfos, string mapDifficulty, string mapCharacteristic)
    {
        foreach (DiffInfo item in diffInfos)
        {
            // Both names are lower-cased before comparing. If nothing matches,
            // hasModifierValues keeps its previous value.
            if (item.difficultyName.ToLower() == mapDifficulty && item.modeName.ToLower() == mapCharacteristic)
            {
                modifiersMap = item.modifierValues;
                modifierRatings = item.modifiersRating;
                hasModifierValues = true;
                return;
            }
        }
    }

    /// <summary>
    /// Collects the localized names of modifiers whose multiplierConditionallyValid is false, using
    /// GameplayState.gameplayModifiers at the moment of the call. It returns empty when the
    /// modifiers model is missing or no modifier qualifies.
    /// </summary>
    private string GetModifiersString()
    {
        string result = "";
        if (BeatSaberObjects.gameplayModifiersModelSO != null)
        {
            foreach (GameplayModifierParamsSO modifierParams in BeatSaberObjects.gameplayModifiersModelSO.CreateModifierParamsList(GameplayState.gameplayModifiers))
            {
                if (!modifierParams.multiplierConditionallyValid)
                {
                    string modifierName = LocalizationHelper.GetText(modifierParams.modifierNameLocalizationKey);
                    result = result + "," + modifierName;
                }
            }
            if (result != "")
            {
                // Drops the leading comma; for example, ",A,B" becomes "A,B".
                result = result.Remove(0, 1);
            }
        }
        return result;
    }

    /// <summary>
    /// Copies the status, stars, three ratings and timing flag from BeatLeaderHelper. The last out
    /// value is discarded, and nothing changes when BeatLeader is not available.
    /// </summary>
    internal void UpdateBeatLeader()
    {
        if (BeatLeaderHelper.isAvailable)
        {
            BeatLeaderHelper.GetRatings(selectedDifficultyBeatmap, out int status, out float blStars, out float acc, out float pass, out float tech, out bool hasTiming, out object _);
            beatLeaderStatus = status;
            beatLeaderStars = blStars;
            accRating = acc;
            passRating = pass;
            techRating = tech;
            timing = hasTiming;
            Plugin.LogDebug(string.Format("BeatLeader: status={0}, stars={1}, accRating={2}, passRating={3}, techRating={4}, timing={5}, modifiers={6}", status, blStars, acc, pass, tech, hasTiming, modifiersString));
            return;
        }
        Plugin.LogDebug("BeatLeader data not available");
    }

    /// <summary>
    /// hasModifierValues is cleared first, so values from an earlier map stop counting even though
    /// modifiersMap and modifierRatings keep their old objects. With no active modifiers no lookup
    /// is started.
    /// </summary>
    private void UpdateBeatLeaderModifiersRating()
    {
        if (BeatLeaderHelper.isAvailable)
        {
            hasModifierValues = false;
            if (modifiersString != "")
            {
                GetModifiersRating(hash, difficulty, characteristic);
            }
        }
    }

    /// <summary>
    /// Acts only when a transition starts while MainMenu is still the active scene and the pp
    /// counter is on. The stars, ranked flag and key are reset even when no selection can be read.
    /// </summary>
    private void OnTransitionDidStart(float duration)
    {
        if (SceneManager.GetActiveScene().name == "MainMenu" && PluginConfig.instance.ppCounter)
        {
            // Cleared up front so that a map no list rates, and non-standard or missing selections,
            // keep no stale key, stars or ranked flag of the map chosen before.
            mapKey = "";
            starRating = 0;
            isScoreSaberRanked = false;
            selectedDifficultyBeatmap = BeatSaberObjects.levelSelectionNavigationController?.selectedDifficultyBeatmap;
            if (selectedDifficultyBeatmap != null)
            {
                difficulty = selectedDifficultyBeatmap.difficulty.ToString().ToLower();
                // Any missing link in the chain yields null, and a null characteristic is not
                // "standard", so no lookups run.
                characteristic = selectedDifficultyBeatmap.parentDifficultyBeatmapSet?.beatmapCharacteristic?.serializedName?.ToLower();
                if (selectedDifficultyBeatmap.level is CustomBeatmapLevel customLevel)
                {
                    // For an id such as "a_b_c" the hash is "c"; parts after the third are
                    // ignored.
                    string[] parts = customLevel.levelID.Split('_');
                    hash = parts.Length > 2 ? parts[2] : "";
                }
                else
                {
                    hash = "";
                }
                // Rating lookups are done only for the standard characteristic.
                if (characteristic == "standard")
                {
                    mapKey = hash + "," + difficulty + "," + characteristic;
                    // Computed before the lookups because their log lines and
                    // UpdateBeatLeaderModifiersRating read modifiersString.
                    modifiersString = GetModifiersString();
                    // SongDetailsCache takes priority, and at most one of the two sources is used
                    // for a selection.
                    if (IsSongDetailsLoaded())
                    {
                        LoadFromSongDetailsCache(hash, difficulty);
                    }
                    else if (IsSongDataCoreInstalled())
                    {
                        LoadFromSongDataCore(hash, difficulty);
                    }
                    if (IsBeatLeaderInstalled())
                    {
                        UpdateBeatLeaderModifiersRating();
                    }
                }
                Plugin.LogDebug("hash=" + hash + ", difficulty=" + difficulty + ", characteristic=" + characteristic);
            }
        }
    }

    /// <summary>
    /// Depth-first search in which each child's name is checked before its own children, so the
    /// first match in that order wins. A null parent or an empty name gives null.
    /// </summary>
    private Transform FindChildRecursive(Transform parent, string childName)
    {
        if (parent == null || childName == string.Empty)
        {
            return null;
        }
        foreach (Transform child in parent)
        {
            if (child.name == childName)
            {
                return child;
            }
            Transform found = FindChildRecursive(child, childName);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Sets a world position. A blank anchor or "(ROOT)" uses the offset as the position,
    /// "(ORIGINAL)" adds the offset to the current position, and any other value names a descendant
    /// of the core HUD controller. An anchor that cannot be found hides the target instead.
    /// </summary>
    private void SetPosition(Transform target, string anchor, Vector3 offset)
    {
        if (anchor.Trim() == string.Empty || anchor == "(ROOT)")
        {
            target.position = offset;
            return;
        }
        if (anchor == "(ORIGINAL)")
        {
            target.position = target.position + offset;
            return;
        }
        Transform anchorTransform = FindChildRecursive(BeatSaberObjects.coreGameHUDController?.transform, anchor);
        if (anchorTransform != null)
        {
            target.position = anchorTransform.position + offset;
            return;
        }
        Plugin.LogDebug(anchor + " not found");
        target.gameObject.SetActive(false);
    }

    /// <summary>
    /// Changes only the alpha of the direct children named "Top" and "BG", keeping their RGB; a
    /// missing child is skipped.
    /// </summary>
    private void SetPanelBackgroundAlpha(Transform panel, float alpha)
    {
        if (panel == null)
        {
            return;
        }
        SpriteRenderer spriteRenderer = panel.Find("Top")?.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = spriteRenderer.color.ColorWithAlpha(alpha);
        }
        spriteRenderer = panel.Find("BG")?.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = spriteRenderer.color.ColorWithAlpha(alpha);
        }
    }

    /// <summary>
    /// Nothing is set up in multiplayer or when the game's setting hides HUD texts.
    /// </summary>
    private void OnGameSceneLoaded()
    {
        if (BS_Utils.Plugin.LevelData.Mode != BS_Utils.Gameplay.Mode.Multiplayer && !BeatSaberSettings.noTextsAndHuds)
        {
            StartCoroutine(OnGameSceneCoroutine());
        }
    }

    internal static void OnGetModifiersRatingFailed(string error)
    {
        Plugin.LogDebug("GetModifiersRating failed: " + error);
    }

    /// <summary>
    /// The 0.2 second wait uses real time, so a time scale does not affect it, and gives the game
    /// scene time to create its objects. Without a beatmap object manager the coroutine stops
    /// before creating anything.
    /// </summary>
    private IEnumerator OnGameSceneCoroutine()
    {
        Plugin.LogDebug("OnGameSceneCoroutine");
        yield return new WaitForSecondsRealtime(0.2f);
        if (BeatSaberObjects.beatmapObjectManager == null)
        {
            yield break;
        }
        // The rating object is always created; each counter below exists only when its config flag
        // is on and takes its anchor and offset from the config.
        new GameObject("BeatSaberRating").AddComponent<BeatSaberRating>();
        if (PluginConfig.instance.accuracyCounter)
        {
            AccuracyCounter accuracyCounter = new GameObject("AccuracyCounter").AddComponent<AccuracyCounter>();
            accuracyCounter.anchor = PluginConfig.instance.accuracyCounterAnchor;
            accuracyCounter.offset = PluginConfig.instance.accuracyCounterOffset;
        }
        if (PluginConfig.instance.progressCounter)
        {
            ProgressCounter progressCounter = new GameObject("ProgressCounter").AddComponent<ProgressCounter>();
            progressCounter.anchor = PluginConfig.instance.progressCounterAnchor;
            progressCounter.offset = PluginConfig.instance.progressCounterOffset;
        }
        if (PluginConfig.instance.notesCounter)
        {
            NotesCounter notesCounter = new GameObject("NotesCounter").AddComponent<NotesCounter>();
            notesCounter.anchor = PluginConfig.instance.notesCounterAnchor;
            notesCounter.offset = PluginConfig.instance.notesCounterOffset;
        }
        if (PluginConfig.instance.ppCounter)
        {
            PPCounter ppCounter = new GameObject("PPCounter").AddComponent<PPCounter>();
            ppCounter.anchor = PluginConfig.instance.ppCounterAnchor;
            ppCounter.offset = PluginConfig.instance.ppCounterOffset;
        }
        if (PluginConfig.instance.activityCounter)
        {
            ActivityCounter activityCounter = new GameObject("ActivityCounter").AddComponent<ActivityCounter>();
            activityCounter.anchor = PluginConfig.instance.activityCounterAnchor;
            activityCounter.offset = PluginConfig.instance.activityCounterOffset;
        }
        // Each built-in HUD part is found by object name, then either hidden or moved by
        // SetPosition; a part that is not found is left as it is.
        _comboPanel = GameObject.Find("ComboPanel");
        if (_comboPanel != null)
        {
            _comboText = _comboPanel.transform.Find("ComboText")?.gameObject.GetComponent<CurvedTextMeshPro>();
            _comboNumText = _comboPanel.transform.Find("ComboCanvas")?.Find("NumText")?.gameObject.GetComponent<CurvedTextMeshPro>();
            _comboLine0 = _comboPanel.transform.Find("Line0")?.gameObject.GetComponent<ImageView>();
            _comboLine1 = _comboPanel.transform.Find("Line1")?.gameObject.GetComponent<ImageView>();
            if (!PluginConfig.instance.comboVisible)
            {
                _comboPanel.SetActive(false);
            }
            else
            {
                SetPosition(_comboPanel.transform, PluginConfig.instance.comboAnchor, PluginConfig.instance.comboOffset);
            }
        }
        _scoreCanvas = GameObject.Find("ScoreCanvas");
        if (_scoreCanvas != null)
        {
            _immediateRankObject = _scoreCanvas.transform.Find("ImmediateRankText")?.gameObject;
            _immediateRankText = _immediateRankObject?.GetComponent<CurvedTextMeshPro>();
            if (!PluginConfig.instance.scoreVisible)
            {
                _scoreCanvas.SetActive(false);
            }
            else
            {
                SetPosition(_scoreCanvas.transform, PluginConfig.instance.scoreAnchor, PluginConfig.instance.scoreOffset);
            }
        }
        _multiplierCanvas = GameObject.Find("MultiplierCanvas");
        if (_multiplierCanvas != null)
        {
            _multiplierFGCircle = _multiplierCanvas.transform.Find("FGCircle")?.gameObject.GetComponent<ImageView>();
            _multiplierBGCircle = _multiplierCanvas.transform.Find("BGCircle")?.gameObject.GetComponent<ImageView>();
            _multiplierXText = _multiplierCanvas.transform.Find("TextPanel")?.Find("XText")?.gameObject.GetComponent<CurvedTextMeshPro>();
            _multiplierNumText = _multiplierCanvas.transform.Find("TextPanel")?.Find("NumText")?.gameObject.GetComponent<CurvedTextMeshPro>();
            if (!PluginConfig.instance.multiplierVisible)
            {
                _multiplierCanvas.SetActive(false);
            }
            else
            {
                SetPosition(_multiplierCanvas.transform, PluginConfig.instance.multiplierAnchor, PluginConfig.instance.multiplierOffset);
            }
        }
        _songProgressCanvas = GameObject.Find("SongProgressCanvas");
        if (_songProgressCanvas != null)
        {
            if (!PluginConfig.instance.timeVisible)
            {
                _songProgressCanvas.SetActive(false);
            }
            else
            {
                SetPosition(_songProgressCanvas.transform, PluginConfig.instance.timeAnchor, PluginConfig.instance.timeOffset);
            }
        }
        _energyPanel = GameObject.Find("EnergyPanel");
        if (_energyPanel != null)
        {
            if (!PluginConfig.instance.energyVisible)
            {
                _energyPanel.SetActive(false);
            }
            else
            {
                SetPosition(_energyPanel.transform, PluginConfig.instance.energyAnchor, PluginConfig.instance.energyOffset);
            }
        }
        // Both panel searches start from the core HUD controller, and a missing controller or
        // panel makes SetPanelBackgroundAlpha return without change.
        SetPanelBackgroundAlpha(FindChildRecursive(BeatSaberObjects.coreGameHUDController?.transform, "LeftPanel"), PluginConfig.instance.leftPanelBGAlpha);
        SetPanelBackgroundAlpha(FindChildRecursive(BeatSaberObjects.coreGameHUDController?.transform, "RightPanel"), PluginConfig.instance.rightPanelBGAlpha);
        // The current built-in colors are saved so the color loop can restore them when glow ends.
        _comboTextColor = _comboText.color;
        _multiplierFGColor = _multiplierFGCircle.color;
        _multiplierBGColor = _multiplierBGCircle.color;
        _comboGlowColor = PluginConfig.instance.glowColorForBuiltinCombo.ColorWithAlpha(glowAlpha);
        _multiplierGlowColor = PluginConfig.instance.glowColorForBuiltinMultiplier.ColorWithAlpha(glowAlpha);
        if (PluginConfig.instance.noSkewVanillaHud)
        {
            // _skew is set through reflection. Toggling enabled off and on runs the component's
            // disable and enable path, which makes Unity UI rebuild the graphic with the new
            // value.
            foreach (ImageView imageView in BeatSaberObjects.coreGameHUDController.GetComponentsInChildren<ImageView>())
            {
                imageView.SetField("_skew", 0f);
                imageView.enabled = false;
                imageView.enabled = true;
                if (imageView.transform.parent.name == "SongProgressCanvas")
                {
                    RectTransform rectTransform = imageView.GetComponent<RectTransform>();
                    // Progress bar images shift right, with their left edge moved by 2.75 and
                    // their right edge by 2.5.
                    rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x + 2.75f, rectTransform.offsetMin.y);
                    rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x + 2.5f, rectTransform.offsetMax.y);
                }
            }
            foreach (CurvedTextMeshPro text in BeatSaberObjects.coreGameHUDController.GetComponentsInChildren<CurvedTextMeshPro>())
            {
                // Clears only the italic bit and keeps every other style flag.
                text.fontStyle &= ~FontStyles.Italic;
                if (text.transform.parent.name == "ScoreCanvas")
                {
                    RectTransform rectTransform = text.GetComponent<RectTransform>();
                    // Score texts are stretched to the full width of their parent, with zero
                    // horizontal offsets.
                    rectTransform.anchorMin = new Vector2(0f, rectTransform.anchorMin.y);
                    rectTransform.anchorMax = new Vector2(1f, rectTransform.anchorMax.y);
                    rectTransform.offsetMin = new Vector2(0f, rectTransform.offsetMin.y);
                    rectTransform.offsetMax = new Vector2(0f, rectTransform.offsetMax.y);
                }
                else if (text.transform.parent.name == "SongProgressCanvas")
                {
                    RectTransform rectTransform = text.GetComponent<RectTransform>();
                    rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x + 2.75f, rectTransform.offsetMin.y);
                    rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x + 2.75f, rectTransform.offsetMax.y);
                }
            }
        }
        if (PluginConfig.instance.coloredVanillaHud)
        {
            StartCoroutine(UpdateHudColorsCoroutine());
        }
    }

    /// <summary>
    /// Polls every 0.1 real seconds while the combo panel and multiplier canvas exist; Unity
    /// reports destroyed objects as null, so the loop ends once they are gone.
    /// </summary>
    private IEnumerator UpdateHudColorsCoroutine()
    {
        while (_comboPanel != null && _multiplierCanvas != null)
        {
            // Recolors only while the text parses as a RankModel.Rank name, so other text in that
            // object is left alone.
            if (_immediateRankText != null && Enum.TryParse(_immediateRankText.text, out RankModel.Rank _))
            {
                // When glow is reported, the color gets alpha 0.75 and the glow shader; otherwise
                // it keeps the returned color with the plain shader.
                Color color = Colors.GetColorForScore(BeatSaberRating.relativeScore, BeatSaberRating.maxModifiedScore, out bool glow);
                if (glow)
                {
                    _immediateRankText.color = color.ColorWithAlpha(glowAlpha);
                    _immediateRankText.fontMaterial.shader = BeatSaberObjects.textGlowShader;
                }
                else
                {
                    _immediateRankText.color = color;
                    _immediateRankText.fontMaterial.shader = BeatSaberObjects.textNoGlowShader;
                }
            }
            // The combo glows while Line0 is active and enabled. In the other branch only the two
            // texts are reset, so the lines keep whatever color and material they had.
            if (_comboLine0.isActiveAndEnabled)
            {
                _comboText.color = _comboGlowColor;
                _comboNumText.color = _comboGlowColor;
                _comboLine0.color = _comboGlowColor;
                _comboLine1.color = _comboGlowColor;
                _comboText.fontMaterial.shader = BeatSaberObjects.textGlowShader;
                _comboNumText.fontMaterial.shader = BeatSaberObjects.textGlowShader;
                _comboLine0.material = BeatSaberObjects.uiGlow;
                _comboLine1.material = BeatSaberObjects.uiGlow;
            }
            else
            {
                _comboText.color = _comboTextColor;
                _comboNumText.color = _comboTextColor;
                _comboText.fontMaterial.shader = BeatSaberObjects.textNoGlowShader;
                _comboNumText.fontMaterial.shader = BeatSaberObjects.textNoGlowShader;
            }
            // The glow is applied when the multiplier number reads "8". Otherwise the colors revert,
            // with the texts taking the saved combo text color.
            if (_multiplierNumText.text == "8")
            {
                _multiplierBGCircle.color = _multiplierGlowColor;
                _multiplierXText.color = _multiplierGlowColor;
                _multiplierNumText.color = _multiplierGlowColor;
                _multiplierBGCircle.material = BeatSaberObjects.uiGlow;
                _multiplierXText.fontMaterial.shader = BeatSaberObjects.textGlowShader;
                _multiplierNumText.fontMaterial.shader = BeatSaberObjects.textGlowShader;
            }
            else
            {
                _multiplierBGCircle.color = _multiplierBGColor;
                _multiplierXText.color = _comboTextColor;
                _multiplierNumText.color = _comboTextColor;
                _multiplierBGCircle.material = BeatSaberObjects.uiNoGlow;
                _multiplierXText.fontMaterial.shader = BeatSaberObjects.textNoGlowShader;
                _multiplierNumText.fontMaterial.shader = BeatSaberObjects.textNoGlowShader;
            }
            // Waiting on real time keeps the polling rate independent of the game's time scale.
            yield return new WaitForSecondsRealtime(0.1f);
        }
    }
}
