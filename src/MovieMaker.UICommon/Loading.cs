using System;
using System.Threading;
using System.Threading.Tasks;
using MovieMaker.UICommon.ITF;

namespace MovieMaker.UICommon
{
    public static class Loading
    {
        /// <summary>
        /// Runs the work on an STA thread while the box shows the message; returns when the work is done.
        /// Without a box the work runs on the calling thread.
        /// </summary>
        public static void ShowSTAThreadLoadingWait(IShowModalBox box, Action work, string message)
        {
            if (box == null)
            {
                work();
                return;
            }
            var done = new TaskCompletionSource<bool>();
            var thread = new Thread(() =>
            {
                try
                {
                    work();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            box.ShowModal(message, done.Task);
            done.Task.GetAwaiter().GetResult();
        }
    }
}
