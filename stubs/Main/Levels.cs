// Stand-in for the game's level data: a level and its difficulty as the level file gives them, the
// modifiers and practice settings a level is played with, and the beatmap's items in time order.
using System;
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

    public GameplayModifiers(EnergyType energyType, bool noFailOn0Energy, bool instaFail, bool failOnSaberClash, EnabledObstacleType enabledObstacleType, bool noBombs, bool fastNotes, bool strictAngles, bool disappearingArrows, SongSpeed songSpeed, bool noArrows, bool ghostNotes, bool proMode, bool zenMode, bool smallCubes)
    {
        this.energyType = energyType;
        this.noFailOn0Energy = noFailOn0Energy;
        this.instaFail = instaFail;
        this.failOnSaberClash = failOnSaberClash;
        this.enabledObstacleType = enabledObstacleType;
        this.noBombs = noBombs;
        this.fastNotes = fastNotes;
        this.strictAngles = strictAngles;
        this.disappearingArrows = disappearingArrows;
        this.songSpeed = songSpeed;
        songSpeedMul = songSpeed switch { SongSpeed.Faster => 1.2f, SongSpeed.SuperFast => 1.5f, SongSpeed.Slower => 0.85f, _ => 1f };
        this.noArrows = noArrows;
        this.ghostNotes = ghostNotes;
        this.proMode = proMode;
        this.zenMode = zenMode;
        _smallCubes = smallCubes;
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

    public bool _smallCubes;

    public bool smallCubes => _smallCubes;
}

public class PracticeSettings
{
    public float startSongTime { get; set; }

    public float songSpeedMul { get; set; } = 1f;

    public override string ToString() => $"PracticeSettings(startSongTime={startSongTime}, songSpeedMul={songSpeedMul})";
}

public abstract class BeatmapDataItem
{
    protected BeatmapDataItem(float time, BeatmapDataItemType type)
    {
        this.time = time;
        this.type = type;
    }

    public enum BeatmapDataItemType
    {
        BeatmapEvent,
        BeatmapObject
    }

    public float time { get; }

    public BeatmapDataItemType type { get; }
}

public abstract class BeatmapObjectData : BeatmapDataItem
{
    protected BeatmapObjectData(float time) : base(time, BeatmapDataItemType.BeatmapObject)
    {
    }
}

/// <summary>An event; the one before it of the same kind is linked, and its kind's state before any event is its default.</summary>
public abstract class BeatmapEventData : BeatmapDataItem
{
    protected BeatmapEventData(float time) : base(time, BeatmapDataItemType.BeatmapEvent)
    {
    }

    public BeatmapEventData previousSameTypeEventData { get; internal set; }

    public abstract BeatmapEventData GetDefault(BeatmapEventData nodeValue);
}

public class SpawnRotationBeatmapEventData : BeatmapEventData
{
    public SpawnRotationBeatmapEventData(float time, float rotation) : base(time)
    {
        this.rotation = rotation;
    }

    public float rotation { get; }

    public override BeatmapEventData GetDefault(BeatmapEventData nodeValue) => new SpawnRotationBeatmapEventData(0f, 0f);
}

public interface IReadonlyBeatmapData
{
    LinkedList<BeatmapDataItem> allBeatmapDataItems { get; }

    int spawnRotationEventsCount { get; }
}

public class BeatmapData : IReadonlyBeatmapData
{
    internal BeatmapData(IEnumerable<BeatmapDataItem> items)
    {
        allBeatmapDataItems = new LinkedList<BeatmapDataItem>(items.OrderBy(item => item.time));
        Dictionary<Type, BeatmapEventData> previous = new Dictionary<Type, BeatmapEventData>();
        foreach (BeatmapEventData eventData in allBeatmapDataItems.OfType<BeatmapEventData>())
        {
            previous.TryGetValue(eventData.GetType(), out BeatmapEventData before);
            eventData.previousSameTypeEventData = before;
            previous[eventData.GetType()] = eventData;
        }
    }

    public LinkedList<BeatmapDataItem> allBeatmapDataItems { get; }

    public int spawnRotationEventsCount => allBeatmapDataItems.OfType<SpawnRotationBeatmapEventData>().Count();
}
