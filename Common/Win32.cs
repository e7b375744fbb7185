/*
 * P/Invoke signatures and sequential structs for pushing a bitmap onto a layered window through a
 * memory device context.
 */
using System;
using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// The user32/gdi32 calls and structs that PerPixelAlphaForm uses for a layered window.
    /// </summary>
    public class Win32
    {
        /// <summary>
        /// Sequential layout keeps the two 32-bit fields in the order of the native POINT; Size
        /// below follows the native SIZE the same way.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            public Int32 x;
            public Int32 y;
            public Point(Int32 x, Int32 y) { this.x = x; this.y = y; }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Size
        {
            public Int32 cx;
            public Int32 cy;
            public Size(Int32 cx, Int32 cy) { this.cx = cx; this.cy = cy; }
        }

        /// <summary>
        /// Pack = 1 keeps the four bytes contiguous, so the struct is exactly four bytes, as the
        /// native BLENDFUNCTION expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        /// <summary>
        /// A DC got here must be given back with ReleaseDC on the same window handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Returns false on failure; Point, Size and BLENDFUNCTION go by reference because the
        /// native function takes pointers.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize,
            IntPtr hdcSrc, ref Point pprSrc, Int32 crKey, ref BLENDFUNCTION pblend, Int32 dwFlags);

        /// <summary>
        /// A DC made here is freed with DeleteDC, not ReleaseDC, and an object put in with
        /// SelectObject should be selected back out before DeleteObject.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
