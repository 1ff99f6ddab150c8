namespace FensaVio
{
    internal static class GameplayState
    {
        /// <summary>
        /// The modifiers chosen for the level being started.
        /// </summary>
        internal static GameplayModifiers gameplayModifiers;
    }
}
