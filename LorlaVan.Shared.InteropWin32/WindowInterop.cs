/*
 * WindowInterop implements IWindowInterop by forwarding each call to the P/Invoke declarations in
 * NativeMethods. It also adds GetWindow and SetWindowPos, which the interface lacks. NativeMethods
 * is internal to the assembly, and WindowLocationMonitor calls it directly. Window longs go
 * through wrappers that pick the 32-bit or 64-bit user32 entry point by pointer size.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LorlaVan.Shared.InteropWin32
{
    /// <summary>
    /// Calls user32 directly.
    /// </summary>
    public class WindowInterop : IWindowInterop
    {
        public IntPtr GetParent(IntPtr hWnd)
        {
            return NativeMethods.GetParent(hWnd);
        }

        public bool ClientToScreen(IntPtr hWnd, ref POINT point)
        {
            return NativeMethods.ClientToScreen(hWnd, ref point);
        }

        public IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName)
        {
            return NativeMethods.FindWindowEx(parent, childAfter, className, windowName);
        }

        public bool IsWindowVisible(IntPtr hWnd)
        {
            return NativeMethods.IsWindowVisible(hWnd);
        }

        public bool GetWindowRect(IntPtr hWnd, ref RECT rect)
        {
            // The interface takes ref, but the native call treats rect as out only, so whatever
            // the caller passed in is overwritten.
            return NativeMethods.GetWindowRect(hWnd, out rect);
        }

        public bool GetClientRect(IntPtr hWnd, ref RECT rect)
        {
            return NativeMethods.GetClientRect(hWnd, out rect);
        }

        public IntPtr GetWindowLong(IntPtr hWnd, int index)
        {
            // Goes through the size-checked wrapper, not a direct import, so it works in 32-bit
            // and 64-bit processes.
            return NativeMethods.GetWindowLong(hWnd, index);
        }

        public bool IsIconic(IntPtr hWnd)
        {
            return NativeMethods.IsIconic(hWnd);
        }

        public IntPtr GetWindow(IntPtr hWnd, GetWindow_Cmd cmd)
        {
            return NativeMethods.GetWindow(hWnd, cmd);
        }

        public bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, SetWindowPosFlags flags)
        {
            return NativeMethods.SetWindowPos(hWnd, hWndInsertAfter, x, y, width, height, flags);
        }
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// Callback shape for EnumChildWindows; returning false stops the enumeration.
        /// </summary>
        internal delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// Win32 returns a 4-byte BOOL, where any nonzero value is true; the MarshalAs maps it to
        /// bool.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ClientToScreen(IntPtr hWnd, ref POINT point);

        /// <summary>
        /// CharSet.Unicode marshals the strings as UTF-16 for the wide FindWindowEx; a null class
        /// or window name matches any.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetClientRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetWindow(IntPtr hWnd, GetWindow_Cmd cmd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, SetWindowPosFlags flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        /// <summary>
        /// The managed names differ from the exports, so EntryPoint names the real user32 function.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        static extern int GetWindowLong32(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern int SetWindowLong32(IntPtr hWnd, int index, int value);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int index, IntPtr value);

        // user32 exports the Ptr forms only in 64-bit processes.
        internal static IntPtr GetWindowLong(IntPtr hWnd, int index)
        {
            // With 8-byte pointers, the full pointer-sized value comes from GetWindowLongPtr.
            // Otherwise, the 32-bit int result is wrapped in an IntPtr of the same size.
            return IntPtr.Size == 8 ? GetWindowLongPtr64(hWnd, index) : new IntPtr(GetWindowLong32(hWnd, index));
        }

        internal static IntPtr SetWindowLong(IntPtr hWnd, int index, IntPtr value)
        {
            // On 32-bit, ToInt32 loses nothing, because IntPtr is 4 bytes there.
            return IntPtr.Size == 8 ? SetWindowLongPtr64(hWnd, index, value) : new IntPtr(SetWindowLong32(hWnd, index, value.ToInt32()));
        }
    }
}
