/*
 * Writes the current room code to a text file under UserData so that an external overlay can read
 * it. Init creates the folder. OnRoomCodeChanged writes the code through the configured format,
 * and OnRoomLeaved empties the file. Both writes are queued onto another thread through
 * MTThreadInvoker and silently ignore any error.
 */
using System;
using System.IO;
using System.Text;

using BeatSaberPlus_Multiplayer.Network;

using CP_SDK.Config;
using CP_SDK.Unity;

namespace BeatSaberPlus_Multiplayer.Managers
{
    /// <summary>
    /// Manager for the Overlay integration (currently only room code)
    /// </summary>
    internal static class OverlayIntegrationManager
    {
        /// <summary>
        /// Resolved once, relative to the working directory at the moment the class is first used.
        /// </summary>
        private static string m_RoomCodeFilePath = Path.Combine(Directory.GetCurrentDirectory(), "UserData", "BeatSaberPlus", "MultiplayerPlus", "RoomCode.txt");

        /// <summary>
        /// Called by the manager to initiate the manager
        /// </summary>
        internal static void Init()
        {
            // A failure here is logged and not rethrown. Later writes to the missing folder then
            // fail silently.
            try
            {
                string l_Directory = Path.GetDirectoryName(m_RoomCodeFilePath);
                if (!Directory.Exists(l_Directory))
                    Directory.CreateDirectory(l_Directory);
            }
            catch(Exception l_Exception)
            {
                Logger.Instance.Error($"[Managers][MultiplayerOverlayIntegrationManager.Init] Failed to create directory \"{Path.GetDirectoryName(m_RoomCodeFilePath)}\"");
                Logger.Instance.Error(l_Exception);
            }
        }

        /// <summary>
        /// Called when the room code changed
        /// </summary>
        /// <param name="p_Code">New room code</param>
        internal static void OnRoomCodeChanged(string p_Code)
        {
            // The write runs later on the invoker's thread, using the code captured at call time
            // and the format read when the write runs.
            MTThreadInvoker.EnqueueOnThread(() =>
            {
                try
                {
                    // FileMode.Create truncates any old content, and FileShare.ReadWrite lets a
                    // reader keep the file open meanwhile. Every "%c" in the format becomes the
                    // code, so "Room %c" with code ABC12 gives "Room ABC12". Encoding.UTF8 writes
                    // a byte-order mark first.
                    using (FileStream l_FileStream = new FileStream(m_RoomCodeFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                        using (StreamWriter l_Writer = new StreamWriter(l_FileStream, Encoding.UTF8))
                            l_Writer.WriteLine(JsonConfig<MPConfig>.Instance.OverlayIntegration.RoomCodeFormat.Replace("%c", p_Code));
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Called when the player leaves a session
        /// </summary>
        internal static void OnRoomLeaved()
        {
            MTThreadInvoker.EnqueueOnThread(() =>
            {
                try
                {
                    // Overwrites the file with only a line terminator, so it still exists but
                    // holds no code.
                    using (FileStream l_FileStream = new FileStream(m_RoomCodeFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                        using (StreamWriter l_Writer = new StreamWriter(l_FileStream, Encoding.UTF8))
                            l_Writer.WriteLine("");
                }
                catch (Exception) { }
            });
        }
    }
}
