/*
 * Win32 message constants and P/Invoke signatures from user32, gdi32 and dwmapi for window
 * handling: bringing a window to the front, sending messages, releasing mouse capture, giving a
 * window a rounded region, and querying desktop composition.
 */
using System;
using System.Runtime.InteropServices;

namespace CaldaVel.Utils
{
    /// <summary>
    /// Windows API 调用
    /// </summary>
    public class DllUtil
    {
        /// <summary>
        /// With WM_SETREDRAW, wParam 0 stops repainting of the window and 1 turns it back on.
        /// </summary>
        public const int WM_SETREDRAW = 0x000B;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// The region handle is passed as an int, the same type CreateRoundRectRgn returns. Once
        /// SetWindowRgn succeeds, the system owns the region.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowRgn(IntPtr hWnd, int hRgn, bool bRedraw);

        [DllImport("gdi32.dll")]
        public static extern int CreateRoundRectRgn(int x1, int y1, int x2, int y2, int w, int h);

        [DllImport("gdi32.dll")]
        public static extern int DeleteObject(int hObject);

        /// <summary>
        /// Returns an HRESULT; pfEnabled is set to nonzero when composition is on.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled(ref int pfEnabled);
    }
}
