/*
 * Forwards log calls at each level to the plugin's IPA logger, which is held in one static field.
 * Each method is a thin wrapper that does nothing while that field is null, so calls made before
 * the logger is assigned are dropped instead of throwing.
 */
using System;

namespace PelviVik
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal static class Logger
    {
        /// <summary>
        /// The plugin constructor assigns this before it writes its first debug line; until then
        /// every wrapper below skips its call.
        /// </summary>
        public static IPA.Logging.Logger logger;
        internal static void Critical(string s) => logger?.Critical(s);
        internal static void Critical(Exception e) => logger?.Critical(e);
        internal static void Debug(string s) => logger?.Debug(s);
        internal static void Debug(Exception e) => logger?.Debug(e);
        internal static void Error(string s) => logger?.Error(s);
        internal static void Error(Exception e) => logger?.Error(e);
        internal static void Info(string s) => logger?.Info(s);
        internal static void Info(Exception e) => logger?.Info(e);
        /// <summary>
        /// Takes the level as an argument so callers can choose it at runtime.
        /// </summary>
        internal static void Log(IPA.Logging.Logger.Level level, string s) => logger?.Log(level, s);
        internal static void Log(IPA.Logging.Logger.Level level, Exception e) => logger?.Log(level, e);
        internal static void Notice(string s) => logger?.Notice(s);
        internal static void Notice(Exception e) => logger?.Notice(e);
        internal static void Trace(string s) => logger?.Trace(s);
        internal static void Trace(Exception e) => logger?.Trace(e);
        internal static void Warn(string s) => logger?.Warn(s);
        internal static void Warn(Exception e) => logger?.Warn(e);
    }
}
