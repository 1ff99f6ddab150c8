// Stand-in for the two song-data libraries other mods read map ratings from: SongDetailsCache (a plug-in the
// mods find by name; SongDetails, Song, SongDifficulty) and SongDataCore (BeatStar songs; no plug-in here). Both
// read the plain JSON song list UserData/SongData.json (hash -> difficulties with stars and ranked flag), where
// the real ones fetch theirs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IPA;
using IPA.Utilities;
using Newtonsoft.Json;

namespace SongDetailsCache
{
    using SongDetailsCache.Structs;

    /// <summary>The library as the loader lists it, which is how the mods find it.</summary>
    [Plugin(RuntimeOptions.SingleStartInit)]
    public class SongDetailsCachePlugin
    {
    }

    public class SongDetails
    {
        public readonly SongArray songs;

        private SongDetails(SongArray songs)
        {
            this.songs = songs;
        }

        /// <summary>The song list, read at once from the file the real library would have downloaded.</summary>
        public static Task<SongDetails> Init() => Task.FromResult(new SongDetails(new SongArray(SongDataFile.Load())));
    }

    public class SongArray
    {
        private readonly Dictionary<string, SongDataFile.Song> _songs;

        internal SongArray(Dictionary<string, SongDataFile.Song> songs)
        {
            _songs = songs;
        }

        public bool FindByHash(string hash, out Song song)
        {
            bool found = _songs.TryGetValue(hash.ToUpperInvariant(), out SongDataFile.Song data);
            song = new Song(found ? data.difficulties.Select(d => new SongDifficulty(Enum.Parse<MapDifficulty>(d.difficulty), d.stars, d.ranked)).ToArray() : Array.Empty<SongDifficulty>());
            return found;
        }
    }
}

namespace SongDetailsCache.Structs
{
    public enum MapDifficulty
    {
        Easy,
        Normal,
        Hard,
        Expert,
        ExpertPlus
    }

    public readonly struct Song
    {
        public Song(IEnumerable<SongDifficulty> difficulties)
        {
            this.difficulties = difficulties;
        }

        public IEnumerable<SongDifficulty> difficulties { get; }
    }

    public readonly struct SongDifficulty
    {
        public SongDifficulty(MapDifficulty difficulty, float stars, bool ranked)
        {
            this.difficulty = difficulty;
            this.stars = stars;
            this.ranked = ranked;
        }

        public MapDifficulty difficulty { get; }

        public float stars { get; }

        public bool ranked { get; }
    }
}

namespace SongDataCore
{
    using SongDataCore.BeatStar;

    public static class Plugin
    {
        public static BeatStarSongs Songs { get; } = new BeatStarSongs();
    }

    public class BeatStarSongs
    {
        private BeatStarDataFile _data;

        public BeatStarDataFile Data => _data ??= new BeatStarDataFile(SongDataFile.Load());

        public bool IsDataAvailable() => Data.Songs.Count > 0;
    }
}

namespace SongDataCore.BeatStar
{
    public class BeatStarDataFile
    {
        internal BeatStarDataFile(Dictionary<string, SongDataFile.Song> songs)
        {
            Songs = songs.ToDictionary(s => s.Key, s => new BeatStarSong
            {
                // This library writes "ExpertPlus" as "Expert+".
                diffs = s.Value.difficulties.Select(d => new BeatStarSongDifficultyStats { diff = d.difficulty.Replace("Plus", "+"), star = d.ranked ? d.stars : 0d }).ToList()
            });
        }

        public Dictionary<string, BeatStarSong> Songs { get; }
    }

    public class BeatStarSong
    {
        public List<BeatStarSongDifficultyStats> diffs;
    }

    public class BeatStarSongDifficultyStats
    {
        public string diff;
        public double star;
    }
}

internal static class SongDataFile
{
    private static string path => Path.Combine(UnityGame.UserDataPath, "SongData.json");

    internal class Song
    {
        public List<Difficulty> difficulties = new List<Difficulty>();
    }

    internal class Difficulty
    {
        public string difficulty;
        public float stars;
        public bool ranked;
    }

    internal static Dictionary<string, Song> Load()
    {
        Dictionary<string, Song> songs = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, Song>>(File.ReadAllText(path)) : new Dictionary<string, Song>();
        return songs.ToDictionary(s => s.Key.ToUpperInvariant(), s => s.Value);
    }
}
