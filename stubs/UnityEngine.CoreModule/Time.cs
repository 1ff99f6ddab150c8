// Stand-in for Unity's Time, Debug and the player loop. FrameLoop is the stand-in's own: the game stand-in
// calls Step for each frame, which runs Start, Update, coroutines and LateUpdate as Unity orders them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        /// <summary>
        /// In this stub this only follows unscaledTime, which moves by the frame steps alone; Unity
        /// reads the real clock since startup.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;

        public static int frameCount { get; private set; }

        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            deltaTime = seconds * timeScale;
            time += deltaTime;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes the exception to standard error; Unity sends it to its console and player log.
        /// </summary>
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class FrameLoop
    {
        /// <summary>One frame of a 90 Hz headset.</summary>
        public const float FrameTime = 1f / 90f;

        public static void Step(float deltaTime = FrameTime)
        {
            Time.Advance(deltaTime);
            List<Behaviour> behaviours = LiveObjects.gameObjects.ToArray().SelectMany(go => go.GetComponents<Behaviour>()).ToList();
            foreach (AudioSource source in behaviours.OfType<AudioSource>())
            {
                source.Advance(deltaTime);
            }
            List<MonoBehaviour> scripts = behaviours.OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour script in scripts.Where(s => s.isActiveAndEnabled && !s.started))
            {
                script.started = true;
                script.RunMessage("Start");
            }
            Send(scripts, "Update");
            ResumeCoroutines(scripts, false);
            Send(scripts, "LateUpdate");
            ResumeCoroutines(scripts, true);
        }

        /// <summary>Steps frames until the condition holds; false if it did not within the time given.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (float t = 0f; !condition(); t += FrameTime)
            {
                if (t > maxSeconds)
                {
                    return false;
                }
                Step();
            }
            return true;
        }

        private static void Send(List<MonoBehaviour> scripts, string message)
        {
            foreach (MonoBehaviour script in scripts.Where(s => s.isActiveAndEnabled && s.started))
            {
                script.RunMessage(message);
            }
        }

        private static void ResumeCoroutines(List<MonoBehaviour> scripts, bool endOfFrame)
        {
            foreach (MonoBehaviour script in scripts.Where(s => !s.destroyed))
            {
                foreach (Coroutine coroutine in script.coroutines.ToArray().Where(c => c.Ready(endOfFrame)))
                {
                    coroutine.Run();
                }
            }
        }
    }
}
