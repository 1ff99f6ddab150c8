// Stand-in for the game's level data: a level and its difficulty as the level file gives them, the
// modifiers and practice settings a level is played with, and the beatmap's items in time order.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public interface IPreviewBeatmapLevel
{
    string levelID { get; }

    string songName { get; }

    float songDuration { get; }
}

public interface IBeatmapLevel : IPreviewBeatmapLevel
{
}

public interface IDifficultyBeatmapSet
{
    BeatmapCharacteristicSO beatmapCharacteristic { get; }
}

public interface IDifficultyBeatmap
{
    IBeatmapLevel level { get; }

    BeatmapDifficulty difficulty { get; }

    IDifficultyBeatmapSet parentDifficultyBeatmapSet { get; }
}

public enum BeatmapDifficulty
{
    Easy,
    Normal,
    Hard,
    Expert,
    ExpertPlus
}

public static class BeatmapDifficultyMethods
{
    public static string SerializedName(this BeatmapDifficulty difficulty) => difficulty.ToString();
}

public class BeatmapCharacteristicSO : ScriptableObject
{
    public string serializedName { get; internal set; }
}

/// <summary>A level read from a level file.</summary>
public class CustomBeatmapLevel : IBeatmapLevel
{
    internal CustomBeatmapLevel(LevelFile level)
    {
        songName = level.songName;
        songDuration = level.songLength;
        levelID = "custom_level_" + level.songName;
        requirements = level.requirements;
    }

    /// <summary>The add-ons the level's file says it needs.</summary>
    public IReadOnlyList<string> requirements { get; }

    public string levelID { get; }

    public string songName { get; }

    public float songDuration { get; }
}

public class CustomDifficultyBeatmapSet : IDifficultyBeatmapSet
{
    internal CustomDifficultyBeatmapSet(BeatmapCharacteristicSO beatmapCharacteristic)
    {
        this.beatmapCharacteristic = beatmapCharacteristic;
    }

    public BeatmapCharacteristicSO beatmapCharacteristic { get; }
}

public class CustomDifficultyBeatmap : IDifficultyBeatmap
{
    internal CustomDifficultyBeatmap(IBeatmapLevel level, BeatmapDifficulty difficulty, IDifficultyBeatmapSet parentDifficultyBeatmapSet)
    {
        this.level = level;
        this.difficulty = difficulty;
        this.parentDifficultyBeatmapSet = parentDifficultyBeatmapSet;
    }

    public IBeatmapLevel level { get; }

    public BeatmapDifficulty difficulty { get; }

    public IDifficultyBeatmapSet parentDifficultyBeatmapSet { get; }
}

public class GameplayModifiers
{
    public GameplayModifiers(float songSpeedMul)
    {
        this.songSpeedMul = songSpeedMul;
        songSpeed = songSpeedMul > 1.2f ? SongSpeed.SuperFast : songSpeedMul > 1f ? SongSpeed.Faster : songSpeedMul < 1f ? SongSpeed.Slower : SongSpeed.Normal;
    }

    public enum EnergyType
    {
        Bar,
        Battery
    }

    public enum EnabledObstacleType
    {
        All,
        FullHeightOnly,
        NoObstacles
    }

    public enum SongSpeed
    {
        Normal,
        Faster,
        Slower,
        SuperFast
    }

    public float songSpeedMul { get; }

    public SongSpeed songSpeed { get; }

    public EnergyType energyType { get; }

    public EnabledObstacleType enabledObstacleType { get; }

    public bool instaFail { get; }

    public bool failOnSaberClash { get; }

    public bool noBombs { get; }

    public bool noArrows { get; }

    public bool noFailOn0Energy { get; }

    public bool zenMode { get; }

    public bool ghostNotes { get; }

    public bool disappearingArrows { get; }

    public bool fastNotes { get; }

    public bool strictAngles { get; }

    public bool proMode { get; }

    public bool smallCubes { get; }
}

public class PracticeSettings
{
    public float startSongTime { get; set; }

    public float songSpeedMul { get; set; } = 1f;

    public override string ToString() => $"PracticeSettings(startSongTime={startSongTime}, songSpeedMul={songSpeedMul})";
}

public abstract class BeatmapDataItem
{
    protected BeatmapDataItem(float time)
    {
        this.time = time;
    }

    public float time { get; }
}

public abstract class BeatmapObjectData : BeatmapDataItem
{
    protected BeatmapObjectData(float time) : base(time)
    {
    }
}

public class SpawnRotationBeatmapEventData : BeatmapDataItem
{
    public SpawnRotationBeatmapEventData(float time, float rotation) : base(time)
    {
        this.rotation = rotation;
    }

    public float rotation { get; }
}

public interface IReadonlyBeatmapData
{
    IEnumerable<BeatmapDataItem> allBeatmapDataItems { get; }

    int spawnRotationEventsCount { get; }
}

public class BeatmapData : IReadonlyBeatmapData
{
    private readonly List<BeatmapDataItem> _items;

    internal BeatmapData(IEnumerable<BeatmapDataItem> items)
    {
        _items = items.OrderBy(item => item.time).ToList();
    }

    public IEnumerable<BeatmapDataItem> allBeatmapDataItems => _items;

    public int spawnRotationEventsCount => _items.OfType<SpawnRotationBeatmapEventData>().Count();
}

/// <summary>A chain of notes: its head and the slices a burst slider is cut into.</summary>
public class SliderData : BeatmapObjectData
{
    public SliderData(float time, Type sliderType, int sliceCount) : base(time)
    {
        this.sliderType = sliderType;
        this.sliceCount = sliceCount;
    }

    public enum Type
    {
        Normal,
        Burst
    }

    public Type sliderType { get; }

    public int sliceCount { get; }
}
