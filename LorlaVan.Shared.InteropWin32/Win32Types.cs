/*
 * Declares sequential-layout RECT and POINT structs that P/Invoke calls fill in as the Win32
 * structures. It also defines the GetWindow command values and the SetWindowPos flags. RECT has
 * value equality, so the location monitor can spot change by comparing two rectangles.
 */
using System;
using System.Runtime.InteropServices;

namespace LorlaVan.Shared.InteropWin32
{
    /// <summary>
    /// A Win32 rectangle in pixels; right and bottom are exclusive.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        /// <summary>
        /// Compares all four edges; two rectangles with the same position but different size are
        /// unequal.
        /// </summary>
        public static bool operator ==(RECT a, RECT b)
        {
            return a.left == b.left && a.top == b.top && a.right == b.right && a.bottom == b.bottom;
        }

        public static bool operator !=(RECT a, RECT b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is RECT && this == (RECT)obj;
        }

        public override int GetHashCode()
        {
            // Edges are shifted apart before XOR: for edges 1,2,3,4 the hash is 1 ^ 512 ^ 196608 ^
            // 67108864 = 67305985. Equal rectangles always hash alike.
            return left ^ (top << 8) ^ (right << 16) ^ (bottom << 24);
        }
    }

    /// <summary>
    /// A Win32 point in pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// These values are passed unchanged as the command argument of GetWindow.
    /// </summary>
    public enum GetWindow_Cmd : uint
    {
        GW_HWNDFIRST = 0,
        GW_HWNDLAST = 1,
        GW_HWNDNEXT = 2,
        GW_HWNDPREV = 3,
        GW_OWNER = 4,
        GW_CHILD = 5
    }

    /// <summary>
    /// Flags can be combined with |: SWP_NOSIZE | SWP_NOMOVE gives 0x0003.
    /// </summary>
    [Flags]
    public enum SetWindowPosFlags : uint
    {
        SWP_NOSIZE = 0x0001,
        SWP_NOMOVE = 0x0002,
        SWP_NOZORDER = 0x0004,
        SWP_NOACTIVATE = 0x0010
    }
}
