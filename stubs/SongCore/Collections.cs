// Stand-in for the SongCore add-on's extra song data: a custom level's per-difficulty requirements, as its
// level file lists them; a level without any has no extra data.
using System.Linq;

namespace SongCore.Data
{
    public class ExtraSongData
    {
        public class DifficultyData
        {
            public AdditionalDifficultyData additionalDifficultyData;
        }

        public class AdditionalDifficultyData
        {
            public string[] _requirements;
        }
    }
}

namespace SongCore
{
    public static class Collections
    {
        public static Data.ExtraSongData.DifficultyData RetrieveDifficultyData(IDifficultyBeatmap beatmap)
        {
            if (beatmap.level is not CustomBeatmapLevel level || level.requirements.Count == 0)
            {
                return null;
            }
            return new Data.ExtraSongData.DifficultyData { additionalDifficultyData = new Data.ExtraSongData.AdditionalDifficultyData { _requirements = level.requirements.ToArray() } };
        }
    }
}
