/*
 * Keeps a history of play results for each beatmap difficulty in memory and stores it as JSON in
 * SongPlayData.json under the game's user data folder. Load must run before any other call,
 * because the dictionary stays null until then. AddRecord adds a result under a composite
 * difficulty key, and GetRecordsForMap and GetBestScore read it back. Save writes the whole
 * dictionary over the file.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.IO;
using IPA.Utilities;
using FensaVio;

#nullable disable

static class RecordStore
{
    static Dictionary<string, IList<Record>> songPlayDataDict;

    public static void Load()
    {
        string path = Path.Combine(UnityGame.UserDataPath, "SongPlayData.json");

        songPlayDataDict = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, IList<Record>>>(File.ReadAllText(path))
                : new Dictionary<string, IList<Record>>();
    }

    public static void Save()
    {
        string path = Path.Combine(UnityGame.UserDataPath, "SongPlayData.json");
        File.WriteAllText(path, JsonConvert.SerializeObject(songPlayDataDict));
    }

    static string GetDifficultyKey(IDifficultyBeatmap difficulty)
    {
        // Joins level id, the difficulty enum's integer value and characteristic name with "___",
        // so the same level is kept separate per difficulty and characteristic.
        return $"{difficulty.level.levelID}___{(int)difficulty.difficulty}___{difficulty.parentDifficultyBeatmapSet.beatmapCharacteristic.serializedName}";
    }

    public static void AddRecord(IDifficultyBeatmap difficulty, bool failedOrRestarted, int modifiedScore, int rawScore, int lastNote)
    {
        // Date is Unix time in milliseconds, and a cleared run stores -1 whatever lastNote was
        // passed.
        var newRecord = new Record()
        {
            Date = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
            ModifiedScore = modifiedScore,
            RawScore = rawScore,
            LastNote = failedOrRestarted ? lastNote : -1,
            Param = 0
        };

        var key = GetDifficultyKey(difficulty);
        if (!songPlayDataDict.ContainsKey(key))
        {
            songPlayDataDict.Add(key, new List<Record>());
        }

        songPlayDataDict[key].Add(newRecord);

        Plugin.LogDebug($"RecordStore.AddRecord: difficulty={key}, LastNote={newRecord.LastNote}");
    }

    public static IList<Record> GetRecordsForMap(IDifficultyBeatmap difficulty)
    {
        IList<Record> list;
        // Returns null, not an empty list, when the difficulty has never been played.
        songPlayDataDict.TryGetValue(GetDifficultyKey(difficulty), out list);
        return list;
    }

    public static int GetBestScore(IDifficultyBeatmap difficulty)
    {
        IList<Record> list;
        songPlayDataDict.TryGetValue(GetDifficultyKey(difficulty), out list);

        if (list == null || list.Count == 0)
        {
            return 0;
        }

        // Counts only cleared runs whose Param lacks the SubmissionDisabled flag and picks the
        // highest modified score, so failed, restarted or non-submitting runs give 0 when nothing
        // else qualifies.
        var record = list.Where(x => x.LastNote < 0 && !((PlayFlags)x.Param).HasFlag(PlayFlags.SubmissionDisabled)).OrderByDescending(x => x.ModifiedScore)
                         .FirstOrDefault();
        if (record == null)
        {
            return 0;
        }

        return record.ModifiedScore;
    }
}
