using System;
using System.Text;

namespace LorlaVan.Shared.InteropWin32
{
    public static class WindowUtils
    {
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;

        const long WS_EX_TOOLWINDOW = 0x00000080L;
        const long WS_EX_APPWINDOW = 0x00040000L;

        /// <summary>
        /// Searches all descendants of parent, depth first, and gives the first window of the
        /// class, or IntPtr.Zero.
        /// </summary>
        public static IntPtr FindChildWindowFromParent(IntPtr parent, string className)
        {
            IntPtr found = IntPtr.Zero;
            StringBuilder name = new StringBuilder(256);
            NativeMethods.EnumChildWindows(parent, (hWnd, lParam) =>
            {
                name.Length = 0;
                if (NativeMethods.GetClassName(hWnd, name, name.Capacity) > 0 && name.ToString() == className)
                {
                    found = hWnd;
                    return false;
                }
                return true;
            }, IntPtr.Zero);
            return found;
        }

        /// <summary>
        /// Makes the window a tool window, which Alt+Tab and the taskbar leave out. Gives the
        /// previous extended style, or IntPtr.Zero on failure.
        /// </summary>
        public static IntPtr RemoveFromAltTabList(IntPtr hWnd)
        {
            long exStyle = NativeMethods.GetWindowLong(hWnd, GWL_EXSTYLE).ToInt64();
            exStyle = (exStyle | WS_EX_TOOLWINDOW) & ~WS_EX_APPWINDOW;
            return NativeMethods.SetWindowLong(hWnd, GWL_EXSTYLE, new IntPtr(exStyle));
        }
    }
}
