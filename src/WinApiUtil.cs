using System;
using System.Runtime.InteropServices;

namespace WelmeLia
{
    /// <summary>
    /// The user32 calls and messages of the main window's system menu and of the second start.
    /// </summary>
    public static class WinApiUtil
    {
        public const int WM_SYSCOMMAND = 0x0112;
        public const int MF_STRING = 0x0000;
        public const int MF_BYPOSITION = 0x0400;
        public static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        //a second start posts this to every top-level window, and the running main window shows itself
        public static readonly int WM_SHOWWELMELIA = RegisterWindowMessage("WM_SHOWWELMELIA");

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool InsertMenu(IntPtr hMenu, int uPosition, int uFlags, int uIDNewItem, string lpNewItem);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
