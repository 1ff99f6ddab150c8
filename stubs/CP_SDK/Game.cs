// Stand-in for the maker's SDK game layer (CP_SDK_BS.Game): the level and menu events it raises from the
// game's scenes, and the player's platform account (a plain local account: the OS user).
using System;

namespace CP_SDK_BS.Game
{
    public class LevelData
    {
        public bool IsReplay { get; internal set; }
    }

    public class LevelCompletionData
    {
        public LevelCompletionResults Results { get; internal set; }
    }

    public static class Logic
    {
        public static event Action OnMenuSceneLoaded;
        public static event Action<LevelData> OnLevelStarted;
        public static event Action<LevelCompletionData> OnLevelEnded;

        internal static void RaiseMenuSceneLoaded() => OnMenuSceneLoaded?.Invoke();
    }

    public static class UserPlatform
    {
        public static string GetUserID() => $"{Environment.UserName}@{Environment.MachineName}";

        public static string GetUserName() => Environment.UserName;
    }
}
