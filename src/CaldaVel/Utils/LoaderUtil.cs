/*
 * Shows and closes a single borderless, top-most loading window with a marquee progress bar.
 * ShowLoadingForm starts the form on its own background STA thread with its own message loop. It
 * blocks the caller until the form is shown or 5 seconds pass. CloseLoadingForm posts Close to
 * that thread. Both methods run under one lock and track the form in one static field, so a second
 * Show before Close does nothing.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 加载中窗体：耗时操作前显示，完成后关闭。窗体在自己的界面线程里运行，主线程忙时也能刷新
    /// </summary>
    public class LoaderUtil
    {
        private static readonly object _lock = new object();
        private static LoadingForm _form;

        public static void ShowLoadingForm()
        {
            lock (_lock)
            {
                if (_form != null)
                {
                    return;
                }
                ManualResetEvent shown = new ManualResetEvent(false);
                LoadingForm form = new LoadingForm();
                form.Shown += (s, e) => shown.Set();
                // Application.Run gives the form its own message loop on the new thread; the loop
                // ends when the form closes, and the thread then finishes.
                Thread thread = new Thread(() => Application.Run(form));
                thread.SetApartmentState(ApartmentState.STA);
                // A background thread, so it does not keep the process alive.
                thread.IsBackground = true;
                thread.Start();
                // Waits at most 5000 ms; the form is recorded even when the wait times out.
                shown.WaitOne(5000);
                _form = form;
            }
        }

        public static void CloseLoadingForm()
        {
            lock (_lock)
            {
                LoadingForm form = _form;
                // Cleared first so a later ShowLoadingForm can create a new form even while this
                // one is still closing.
                _form = null;
                if (form != null && form.IsHandleCreated && !form.IsDisposed)
                {
                    // The form belongs to its own thread, so Close is marshalled there with
                    // BeginInvoke, which returns without waiting.
                    form.BeginInvoke(new Action(form.Close));
                }
            }
        }

        private class LoadingForm : Form
        {
            public LoadingForm()
            {
                FormBorderStyle = FormBorderStyle.None;
                StartPosition = FormStartPosition.CenterScreen;
                ShowInTaskbar = false;
                TopMost = true;
                BackColor = Color.White;
                Size = new Size(220, 80);

                Label label = new Label
                {
                    Text = "正在加载，请稍候…",
                    Dock = DockStyle.Top,
                    Height = 40,
                    TextAlign = ContentAlignment.MiddleCenter
                };
                ProgressBar bar = new ProgressBar
                {
                    Style = ProgressBarStyle.Marquee,
                    MarqueeAnimationSpeed = 30,
                    Location = new Point(20, 45),
                    Size = new Size(180, 16)
                };
                // The bar sits at y 45, below the 40-pixel label docked at the top, inside the
                // 220×80 window.
                Controls.Add(bar);
                Controls.Add(label);
            }
        }
    }
}
