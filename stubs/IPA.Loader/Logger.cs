// Stand-in for the mod loader's logger: each plug-in's lines go to the console as "[Name] Level: text".
using System;

namespace IPA.Logging
{
    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public enum Level
        {
            Trace,
            Debug,
            Info,
            Notice,
            Warning,
            Error,
            Critical
        }

        /// <summary>
        /// Each line goes only to the console here, while the loader's own logger also writes log
        /// files.
        /// </summary>
        public void Log(Level level, string message) => Console.WriteLine($"[{_name}] {level}: {message}");

        public void Log(Level level, Exception exception) => Log(level, exception.ToString());

        public void Trace(string message) => Log(Level.Trace, message);

        public void Trace(Exception exception) => Log(Level.Trace, exception);

        public void Debug(string message) => Log(Level.Debug, message);

        public void Debug(Exception exception) => Log(Level.Debug, exception);

        public void Info(string message) => Log(Level.Info, message);

        public void Info(Exception exception) => Log(Level.Info, exception);

        public void Notice(string message) => Log(Level.Notice, message);

        public void Notice(Exception exception) => Log(Level.Notice, exception);

        public void Warn(string message) => Log(Level.Warning, message);

        public void Warn(Exception exception) => Log(Level.Warning, exception);

        public void Error(string message) => Log(Level.Error, message);

        public void Error(Exception exception) => Log(Level.Error, exception);

        public void Critical(string message) => Log(Level.Critical, message);

        public void Critical(Exception exception) => Log(Level.Critical, exception);
    }
}
