using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CaldaVel.Entity
{
    /// 当前的 PowerPoint 应用
    public class PPTApp
    {
        /// PowerPoint 应用（插件启动时设置）
        public static Microsoft.Office.Interop.PowerPoint.Application App { get; set; }

        /// 是否运行在 PowerPoint 中（否则为 WPS）
        public static bool IsPowerPoint { get; set; }

        /// PowerPoint 主窗口句柄
        public static IntPtr Handle
        {
            // Read fresh on every access; zero while the process has no main window.
            get { return Process.GetCurrentProcess().MainWindowHandle; }
        }

        /// PowerPoint 主窗口，作为弹出窗口的所有者；取不到主窗口时为 null（弹窗不设所有者）
        public static MainWindow Instance
        {
            get
            {
                IntPtr handle = Handle;
                return handle == IntPtr.Zero ? null : new MainWindow(handle);
            }
        }

        /// PowerPoint 主窗口是否最小化
        public static bool Minimized
        {
            get
            {
                IntPtr handle = Handle;
                // A zero handle counts as not minimized.
                return handle != IntPtr.Zero && IsIconic(handle);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Must match the Win32 RECT layout, so the field order stays Left, Top, Right, Bottom.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// PowerPoint 主窗口
        public class MainWindow : IWin32Window
        {
            public MainWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }

            /// 窗口高度（磅，与幻灯片尺寸同一单位）
            public float Height
            {
                get
                {
                    RECT rect;
                    // Returns 0 when the window rectangle cannot be read, so callers must allow
                    // for a zero height.
                    if (!GetWindowRect(Handle, out rect))
                    {
                        return 0;
                    }
                    using (Graphics g = Graphics.FromHwnd(Handle))
                    {
                        // Pixels to points at 72 points per inch. For example, 1080 px at 96 DPI
                        // gives 810 pt, and at 144 DPI gives 540 pt.
                        return (rect.Bottom - rect.Top) * 72f / g.DpiY;
                    }
                }
            }
        }
    }
}
