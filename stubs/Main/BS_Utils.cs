// Stand-in for the BS_Utils mod, plain: the data of the level being played (set by the game stand-in as the
// level's scene is built), the player's platform user, and the score submission switch (the mods keeping
// submission off).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BS_Utils
{
    public static class Plugin
    {
        public static Gameplay.LevelData LevelData { get; } = new Gameplay.LevelData();
    }
}

namespace BS_Utils.Gameplay
{
    public enum Mode
    {
        None,
        Standard,
        Mission,
        Multiplayer
    }

    public class LevelData
    {
        public bool IsSet { get; private set; }

        public Mode Mode { get; private set; }

        public GameplayCoreSceneSetupData GameplayCoreSceneSetupData { get; private set; }

        internal void Set(GameplayCoreSceneSetupData gameplayCoreSceneSetupData, Mode mode)
        {
            GameplayCoreSceneSetupData = gameplayCoreSceneSetupData;
            Mode = mode;
            IsSet = true;
        }
    }

    public static class ScoreSubmission
    {
        private static readonly HashSet<string> _prolongedDisablers = new HashSet<string>();

        /// <summary>Scores are not submitted while any mod keeps submission disabled.</summary>
        public static bool Disabled => _prolongedDisablers.Count > 0;

        public static void ProlongedDisableSubmission(string mod) => _prolongedDisablers.Add(mod);

        public static void RemoveProlongedDisable(string mod) => _prolongedDisablers.Remove(mod);
    }

    public static class GetUserInfo
    {
        public static Task<UserInfo> GetUserAsync() => new LocalPlatformUserModel().GetUserInfo();
    }
}

namespace BS_Utils.Utilities
{
    /// <summary>The mod's game events; the mods of this stage only import its namespace.</summary>
    public static class BSEvents
    {
    }
}
