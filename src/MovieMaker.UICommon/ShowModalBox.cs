/*
 * Shows a message in a small centered tool window as a modal dialog that stays open until the
 * given task completes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MovieMaker.UICommon.ITF;

namespace MovieMaker.UICommon
{
    public class ShowModalBox : IShowModalBox
    {
        public void ShowModal(string message, Task work)
        {
            var window = new Window
            {
                Content = new TextBlock { Text = message, Margin = new Thickness(40, 20, 40, 20) },
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            // Closing is cancelled while the task runs, so the user can't dismiss the box early.
            window.Closing += (sender, e) => e.Cancel = !work.IsCompleted;
            // The continuation may run on a pool thread, so Close is queued on the window's
            // dispatcher; if the task is already done, the queued close runs once ShowDialog
            // starts its loop.
            work.ContinueWith(t => window.Dispatcher.BeginInvoke(new Action(window.Close)));
            window.ShowDialog();
        }
    }
}
