using System.Collections.Generic;

namespace FensaVio
{
    internal static class LeaderboardMapConstructor
    {
        /// <summary>
        /// ScoreSaber's ranked flag and stars per map key ("hash,difficulty,characteristic").
        /// </summary>
        internal static readonly Dictionary<string, (bool, float)> cache = new Dictionary<string, (bool, float)>();
    }
}
