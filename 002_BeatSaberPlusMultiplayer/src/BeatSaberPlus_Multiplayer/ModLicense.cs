/*
 * Loads an optional data file from the game's UserData folder on a coroutine and exposes its bytes
 * through Raw, while IsReady reports that the attempt has finished. A missing file, or a file of
 * any length other than 48 bytes, leaves Raw null but still sets IsReady. Plugin checks IsReady
 * before it opens the multiplayer UI.
 */
using CP_SDK.Unity;
using System;
using System.Collections;
using System.IO;

namespace BeatSaberPlus_Multiplayer
{
    /// <summary>
    /// Mod license
    /// </summary>
    internal static class ModLicense
    {
        internal static bool    IsReady { get; private set; } = false;
        internal static byte[]  Raw     { get; private set; } = null;
        internal static void Init()
        {
            // Later calls to Init start nothing, because m_WasInit stays true after the first
            // call.
            if (!m_WasInit)
                MTCoroutineStarter.Start(Coroutine_Init());

            m_WasInit = true;
        }
        private static IEnumerator Coroutine_Init()
        {
            // Waits one frame before touching the file system.
            yield return null;

            string l_FilePath = Path.Combine(Environment.CurrentDirectory, "UserData/" + CP_SDK.ChatPlexSDK.ProductName + "Plus/ModLicense.dat");

            byte[]? l_RawCandidate = null;
            // The read inside the condition runs only when the file exists, because || stops at
            // the first true operand and a missing file is never opened.
            if (!File.Exists(l_FilePath) || (l_RawCandidate = File.ReadAllBytes(l_FilePath)).Length != 48)
            {
                Raw     = null;
                IsReady = true;
                yield break;
            }

            Raw     = l_RawCandidate;
            IsReady = true;
        }

        private static bool m_WasInit = false;
    }
}
