// Stand-in for the game's solo level selection (the level browser, the level detail view, the leaderboard,
// the gameplay setup panel), plain: the browser holds the pack, level and difficulty the player picked and
// raises the events the game raises when the player picks them or presses the action button.
using System;
using System.Runtime.CompilerServices;
using HMUI;
using UnityEngine;

public enum SongPackMask
{
    all
}

public enum BeatmapDifficultyMask
{
    All
}

public enum SelectLevelCategoryViewController_LevelCategory
{
    All
}

public class LevelSelectionNavigationController : ViewController
{
    private StandardLevelDetailView _levelDetailView;

    public event Action<LevelSelectionNavigationController> didChangeDifficultyBeatmapEvent;
    public event Action<LevelSelectionNavigationController, BeatmapLevelPack> didSelectLevelPackEvent;
    public event Action<LevelSelectionNavigationController> didPressActionButtonEvent;
    public event Action<LevelSelectionNavigationController, StandardLevelDetailViewController.ContentType> didChangeLevelDetailContentEvent;

    public BeatmapLevelPack selectedBeatmapLevelPack { get; private set; }
    public BeatmapLevel beatmapLevel { get; private set; }
    public BeatmapKey beatmapKey { get; private set; }
    public SelectLevelCategoryViewController_LevelCategory selectedLevelCategory { get; private set; }
    public string actionButtonText { get; private set; }
    private IDifficultyBeatmap _selectedDifficultyBeatmap;

    public IDifficultyBeatmap selectedDifficultyBeatmap
    {
        get => _selectedDifficultyBeatmap;
        internal set
        {
            _selectedDifficultyBeatmap = value;
            didChangeDifficultyBeatmapEvent?.Invoke(this);
        }
    }

    /// <summary>The level detail view sits in its panel three levels under the detail view controller, as in the game.</summary>
    private void Awake()
    {
        Transform detailViewController = new GameObject("StandardLevelDetailViewController", typeof(RectTransform), typeof(CanvasGroup), typeof(StandardLevelDetailViewController)).transform;
        detailViewController.SetParent(transform, false);
        Transform levelDetail = new GameObject("LevelDetail").transform;
        levelDetail.SetParent(detailViewController, false);
        Transform panel = new GameObject("Panel").transform;
        panel.SetParent(levelDetail, false);
        _levelDetailView = new GameObject("StandardLevelDetailView").AddComponent<StandardLevelDetailView>();
        _levelDetailView.transform.SetParent(panel, false);
    }

    public void Setup(SongPackMask songPackMask, BeatmapDifficultyMask allowedBeatmapDifficultyMask, BeatmapCharacteristicSO[] notAllowedCharacteristics, bool hidePacksIfOneOrNone,
        bool hidePracticeButton, string actionButtonText, BeatmapLevelPack levelPackToBeSelectedAfterPresent, SelectLevelCategoryViewController_LevelCategory startLevelCategory,
        BeatmapLevel beatmapLevelToBeSelectedAfterPresent, bool enableCustomLevels)
    {
        this.actionButtonText = actionButtonText;
        selectedBeatmapLevelPack = levelPackToBeSelectedAfterPresent;
        selectedLevelCategory = startLevelCategory;
        beatmapLevel = beatmapLevelToBeSelectedAfterPresent;
    }

    /// <summary>The stand-in's own: the player picks a level and its difficulty.</summary>
    public void SelectLevel(BeatmapLevel level, BeatmapKey key)
    {
        beatmapLevel = level;
        beatmapKey = key;
        _levelDetailView.RefreshContent();
        didChangeLevelDetailContentEvent?.Invoke(this, StandardLevelDetailViewController.ContentType.OwnedAndReady);
        didChangeDifficultyBeatmapEvent?.Invoke(this);
    }

    /// <summary>The stand-in's own: the player presses the action button.</summary>
    public void PressActionButton() => didPressActionButtonEvent?.Invoke(this);
}

public class StandardLevelDetailViewController : ViewController
{
    public enum ContentType
    {
        Loading,
        OwnedAndReady,
        Error
    }
}

public class StandardLevelDetailView : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshContent()
    {
    }
}

public class PlayerSettingsPanelController
{
    public enum PlayerSettingsPanelLayout
    {
        Singleplayer
    }
}

public class GameplaySetupViewController : ViewController
{
    public bool showModifiers { get; private set; }

    public void Setup(bool showModifiers, bool showEnvironmentOverrideSettings, bool showColorSchemesSettings, bool showMultiplayer, PlayerSettingsPanelController.PlayerSettingsPanelLayout playerSettingsPanelLayout)
    {
        this.showModifiers = showModifiers;
    }
}
