// Stand-in for the BS_Utils mod, plain: the data of the level being played (set by the game stand-in as the
// level's scene is built) and the player's platform user.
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
