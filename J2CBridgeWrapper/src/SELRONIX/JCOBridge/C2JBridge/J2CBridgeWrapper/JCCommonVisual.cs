/*
 * Declares the user32 window functions and SetWindowPos flags that the visual wrappers use, and
 * picks the right window-long entry point at run time. GetWindowLongPtr and SetWindowLongPtr test
 * IntPtr.Size. A size of 8 routes to the pointer-sized W exports. Any other size routes to the
 * 32-bit W exports, whose int result is widened into an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace SELRONIX.JCOBridge.C2JBridge.J2CBridgeWrapper
{
    /// <summary>
    /// The user32 window calls used by the visual wrappers. GetWindowLongPtr and SetWindowLongPtr are
    /// exported by user32 only in 64-bit processes; a 32-bit process uses GetWindowLong and
    /// SetWindowLong.
    /// </summary>
    static class JCCommonVisual
    {
        /// <summary>
        /// Sequential layout matches the native RECT that GetWindowRect fills, so the field order
        /// Left, Top, Right, Bottom must stay as it is.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Bit flags for the uFlags argument of SetWindowPos; they combine with |, e.g.
        /// SWP_NOZORDER | SWP_NOACTIVATE.
        /// </summary>
        public const uint SWP_NOZORDER = 0x0004;
        public const uint SWP_NOACTIVATE = 0x0010;
        public const uint SWP_SHOWWINDOW = 0x0040;
        public const uint SWP_HIDEWINDOW = 0x0080;

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        static extern int GetWindowLong32(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        public static IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex)
        {
            if (IntPtr.Size == 8) return GetWindowLongPtr64(hWnd, nIndex);
            return new IntPtr(GetWindowLong32(hWnd, nIndex));
        }

        public static IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            if (IntPtr.Size == 8) return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            // In a 32-bit process IntPtr is 4 bytes, so ToInt32 keeps the whole value, and the
            // previous value comes back widened to IntPtr.
            return new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
        }
    }
}
