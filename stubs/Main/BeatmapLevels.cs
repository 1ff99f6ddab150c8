// Stand-in for the game's level library of the newer API (BeatmapLevel, BeatmapKey, packs) and the colour
// and environment settings a level starts with, plain: the levels the library holds are those added to it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public interface IBeatmapLevelData
{
}

public class BeatmapLevel
{
    public BeatmapLevel(string levelID, string songName, params BeatmapKey[] beatmapKeys)
    {
        this.levelID = levelID;
        this.songName = songName;
        _beatmapKeys = beatmapKeys;
    }

    private readonly BeatmapKey[] _beatmapKeys;

    public string levelID { get; }
    public string songName { get; }
    public Sprite coverImage { get; set; }
    public IBeatmapLevelData levelData { get; set; }
    public string[] requirements { get; set; } = new string[0];

    public IEnumerable<BeatmapKey> GetBeatmapKeys() => _beatmapKeys;
}

public struct BeatmapKey
{
    public BeatmapKey(string levelId, BeatmapCharacteristicSO beatmapCharacteristic, BeatmapDifficulty difficulty)
    {
        this.levelId = levelId;
        this.beatmapCharacteristic = beatmapCharacteristic;
        this.difficulty = difficulty;
    }

    public string levelId { get; }
    public BeatmapCharacteristicSO beatmapCharacteristic { get; }
    public BeatmapDifficulty difficulty { get; }
}

public class BeatmapLevelPack
{
}

/// <summary>The levels the game has installed.</summary>
public static class BeatmapLevelsModel
{
    public static List<BeatmapLevel> Levels { get; } = new List<BeatmapLevel>();
}

public class ColorScheme
{
}

public class ColorSchemesSettings
{
    public bool overrideDefaultColors { get; set; }

    public ColorScheme GetSelectedColorScheme() => new ColorScheme();
}

public class OverrideEnvironmentSettings
{
}
