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

public class PlatformLeaderboardViewController : ViewController
{
    public BeatmapKey beatmapKey { get; private set; }

    public PlatformLeaderboardsModel leaderboardsModel { get; } = null;

    public void SetData(ref BeatmapKey beatmapKey) => this.beatmapKey = beatmapKey;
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
