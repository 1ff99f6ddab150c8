// Stand-in for the mod loader's utilities: the game's version, folder and user-data folder, the version type the
// mods compare, and the main-thread scheduler.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

namespace IPA.Utilities
{
    public static class UnityGame
    {
        /// <summary>The version of the game stand-in.</summary>
        public static AlmostVersion GameVersion { get; set; } = new AlmostVersion("1.29.4");

        public static string UserDataPath => Path.Combine(InstallPath, "UserData");

        /// <summary>The game's folder: the working folder.</summary>
        public static string InstallPath => Directory.GetCurrentDirectory();
    }

    /// <summary>A version such as "1.29.4"; missing parts count as 0.</summary>
    public class AlmostVersion : IComparable<AlmostVersion>
    {
        private readonly string _text;
        private readonly int[] _parts;

        public AlmostVersion(string version)
        {
            _text = version;
            _parts = version.Split('.').Select(p => int.TryParse(new string(p.TakeWhile(char.IsDigit).ToArray()), out int n) ? n : 0).ToArray();
        }

        public int CompareTo(AlmostVersion other)
        {
            for (int i = 0; i < Math.Max(_parts.Length, other._parts.Length); i++)
            {
                int compare = _parts.ElementAtOrDefault(i).CompareTo(other._parts.ElementAtOrDefault(i));
                if (compare != 0)
                {
                    return compare;
                }
            }
            return 0;
        }

        public static bool operator <(AlmostVersion a, AlmostVersion b) => a.CompareTo(b) < 0;

        public static bool operator >(AlmostVersion a, AlmostVersion b) => a.CompareTo(b) > 0;

        public static bool operator <=(AlmostVersion a, AlmostVersion b) => a.CompareTo(b) <= 0;

        public static bool operator >=(AlmostVersion a, AlmostVersion b) => a.CompareTo(b) >= 0;

        public override string ToString() => _text;
    }
}

namespace IPA.Utilities.Async
{
    /// <summary>Runs work on the frame loop's thread: what is queued runs in the next frame, in the Update of an object
    /// the loader makes when it starts the plug-ins.</summary>
    public class UnityMainThreadTaskScheduler : TaskScheduler
    {
        private static readonly UnityMainThreadTaskScheduler scheduler = new UnityMainThreadTaskScheduler();
        private static Runner runner;
        private readonly ConcurrentQueue<Task> _tasks = new ConcurrentQueue<Task>();

        public static TaskFactory Factory { get; } = new TaskFactory(scheduler);

        internal static void Start()
        {
            if (runner == null)
            {
                GameObject gameObject = new GameObject(nameof(UnityMainThreadTaskScheduler));
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
                runner = gameObject.AddComponent<Runner>();
            }
        }

        protected override void QueueTask(Task task) => _tasks.Enqueue(task);

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;

        protected override IEnumerable<Task> GetScheduledTasks() => _tasks.ToArray();

        private class Runner : MonoBehaviour
        {
            private void Update()
            {
                while (scheduler._tasks.TryDequeue(out Task task))
                {
                    scheduler.TryExecuteTask(task);
                }
            }
        }
    }
}
