namespace FensaVio
{
    internal static class LocalizationHelper
    {
        /// <summary>
        /// The game's text for a localization key, in the player's language.
        /// </summary>
        internal static string GetText(string key)
        {
            return Polyglot.Localization.Get(key);
        }
    }
}
