using System;
using System.Runtime.InteropServices;

namespace FensaVio
{
    /// <summary>
    /// The helper program's window is looked up through user32, which only Windows has; elsewhere
    /// no window is ever found.
    /// </summary>
    internal static class WindowsAPI
    {
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        private static extern nint FindWindowW(string className, string windowName);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
        private static extern nint SendMessageW(nint hWnd, int msg, int wParam, IntPtr lParam);

        internal static nint FindWindow(string className, string windowName)
        {
            return OperatingSystem.IsWindows() ? FindWindowW(className, windowName) : IntPtr.Zero;
        }

        internal static nint SendMessage(nint hWnd, int msg, int wParam, IntPtr lParam)
        {
            return OperatingSystem.IsWindows() ? SendMessageW(hWnd, msg, wParam, lParam) : IntPtr.Zero;
        }
    }
}
