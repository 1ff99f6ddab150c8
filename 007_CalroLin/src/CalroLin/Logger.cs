/*
 * Static front for the BSIPA logger that Plugin's constructor stores in logger. Every method
 * forwards to the same-named logger method through a null-conditional call, so messages sent
 * before the logger is set are dropped without error.
 */
using System;
using IPALogger = IPA.Logging.Logger;

namespace CalroLin
{
    internal static class Logger
    {
        /// <summary>
        /// Set once in the Plugin constructor; while it is null, all wrappers do nothing.
        /// </summary>
        public static IPALogger logger;
        internal static void Critical(string s) => logger?.Critical(s);
        internal static void Critical(Exception e) => logger?.Critical(e);
        internal static void Debug(string s) => logger?.Debug(s);
        internal static void Debug(Exception e) => logger?.Debug(e);
        internal static void Error(string s) => logger?.Error(s);
        internal static void Error(Exception e) => logger?.Error(e);
        internal static void Info(string s) => logger?.Info(s);
        internal static void Info(Exception e) => logger?.Info(e);
        internal static void Log(IPALogger.Level level, string s) => logger?.Log(level, s);
        internal static void Log(IPALogger.Level level, Exception e) => logger?.Log(level, e);
        internal static void Notice(string s) => logger?.Notice(s);
        internal static void Notice(Exception e) => logger?.Notice(e);
        internal static void Trace(string s) => logger?.Trace(s);
        internal static void Trace(Exception e) => logger?.Trace(e);
        internal static void Warn(string s) => logger?.Warn(s);
        internal static void Warn(Exception e) => logger?.Warn(e);
    }
}
