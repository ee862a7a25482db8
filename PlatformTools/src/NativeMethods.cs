/*
 * Declares the user32 and gdi32 functions, messages and structures that the controls call
 * directly. It also adds two helpers built on them: a version test for Windows XP and a way to
 * start dragging a window from its client area.
 */
using System;
using System.Runtime.InteropServices;

namespace PlatformTools
{
    /// <summary>
    /// Windows API entry points and constants used by the controls.
    /// </summary>
    internal class NativeMethods
    {
        public static readonly IntPtr NullHandle = IntPtr.Zero;
        public static readonly IntPtr OneHandle = new IntPtr(1);

        public const int WM_SETREDRAW = 0x000B;
        public const int WM_HSCROLL = 0x0114;
        public const int WM_VSCROLL = 0x0115;
        public const int WM_NCLBUTTONDOWN = 0x00A1;
        public const int HTCAPTION = 2;
        public const int SB_HORZ = 0;
        public const int SB_VERT = 1;
        public const int BCM_SETSHIELD = 0x160C;

        /// <summary>
        /// These SIF flags are ORed into SCROLLINFO.fMask to choose which fields GetScrollInfo
        /// fills or SetScrollInfo applies.
        /// </summary>
        public const uint SIF_RANGE = 0x0001;
        public const uint SIF_PAGE = 0x0002;
        public const uint SIF_POS = 0x0004;
        public const uint SIF_TRACKPOS = 0x0010;

        public enum MenuFlags
        {
            MfGrayed = 0x0001
        }

        public enum WindowsMessages
        {
            WmSysCommand = 0x0112
        }

        /// <summary>
        /// Sequential layout keeps the fields in native order. cbSize must hold
        /// Marshal.SizeOf(SCROLLINFO) before each call, or the API call fails.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SCROLLINFO
        {
            public uint cbSize;
            public uint fMask;
            public int nMin;
            public int nMax;
            public uint nPage;
            public int nPos;
            public int nTrackPos;
        }

        /// <summary>
        /// Windows XP (5.1) or Server 2003 (5.2).
        /// </summary>
        public static bool IsXP
        {
            get
            {
                var os = Environment.OSVersion;
                // Major 5 with minor 1 or higher matches 5.1 and 5.2 but not 5.0; 6.x and later
                // fail the major test.
                return os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor >= 1;
            }
        }

        /// <summary>
        /// Hands a press on the client area to the window caption, so the window is dragged.
        /// </summary>
        public static void DefaultCaptureCaption(IntPtr hwnd)
        {
            // Capture is released first because the control still holds the mouse after the press.
            // The caption message then makes the default window procedure start a move, as if the
            // title bar had been pressed.
            ReleaseCapture();
            SendMessage(hwnd, WM_NCLBUTTONDOWN, new IntPtr(HTCAPTION), NullHandle);
        }

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetScrollInfo(IntPtr hWnd, int fnBar, ref SCROLLINFO lpsi);

        [DllImport("user32.dll")]
        public static extern int SetScrollInfo(IntPtr hWnd, int fnBar, ref SCROLLINFO lpsi, [MarshalAs(UnmanagedType.Bool)] bool fRedraw);

        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool bRevert);

        /// <summary>
        /// CharSet.Unicode binds the wide AppendMenuW entry point and marshals the text as UTF-16.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);

        /// <summary>
        /// The color is a COLORREF, laid out as 0x00BBGGRR.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern uint SetPixel(IntPtr hdc, int x, int y, uint color);
    }
}
