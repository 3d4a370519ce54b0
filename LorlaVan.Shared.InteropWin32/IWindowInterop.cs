using System;

namespace LorlaVan.Shared.InteropWin32
{
    /// <summary>
    /// The user32 window calls the client makes, behind an interface so they can be replaced.
    /// </summary>
    public interface IWindowInterop
    {
        IntPtr GetParent(IntPtr hWnd);
        bool ClientToScreen(IntPtr hWnd, ref POINT point);
        IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);
        bool IsWindowVisible(IntPtr hWnd);
        bool GetWindowRect(IntPtr hWnd, ref RECT rect);
        bool GetClientRect(IntPtr hWnd, ref RECT rect);
        IntPtr GetWindowLong(IntPtr hWnd, int index);
        bool IsIconic(IntPtr hWnd);
    }
}
