/*
 * Walks WPF trees. It climbs to the nearest ancestor of a type through the visual or the logical
 * tree, and collects descendants of a type. DoEvents pumps the dispatcher queue in a nested frame
 * until background-priority work is reached.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace MovieMaker.StoryTimeline.TimeLine.Helper
{
    public class VisualHelper
    {
        public static T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            // The start object itself is tested first. The walk stops with null at the root or at
            // the first node that is not a Visual, such as a content element.
            while (obj != null && (obj as Visual) != null)
            {
                if (obj is T)
                {
                    return obj as T;
                }
                obj = VisualTreeHelper.GetParent(obj);
            }
            return default(T);
        }

        public static List<T> FindVisualChild<T>(DependencyObject obj) where T : UIElement
        {
            List<T> list = new List<T>();

            FindVisualChild<T>(obj, list);

            return list;
        }

        /// <summary>
        /// Depth-first search that does not descend into a match, so a T nested inside another T is
        /// not collected.
        /// </summary>
        private static void FindVisualChild<T>(DependencyObject obj, List<T> list) where T : UIElement
        {
            int count = VisualTreeHelper.GetChildrenCount(obj);

            for (int i = 0; i < count; i++)
            {
                DependencyObject o = VisualTreeHelper.GetChild(obj, i);

                if (o != null)
                {
                    if (o is T)
                    {
                        list.Add(o as T);
                    }
                    else
                    {
                        FindVisualChild(o, list);
                    }
                }
            }
        }

        public static T GetParent<T>(DependencyObject obj) where T : DependencyObject
        {
            // Climbs the logical tree instead, but still ends at the first node that is not a
            // Visual.
            while (obj != null && (obj as Visual) != null)
            {
                if (obj is T)
                {
                    return obj as T;
                }
                obj = LogicalTreeHelper.GetParent(obj);
            }
            return default(T);
        }

        /// <summary>
        /// Provides just a bare minimum of functionality for use in fire-and-forget animations. Such as rotating ring during loading.
        /// 在循环中追加消息。
        /// </summary>
        public static void DoEvents()
        {
            // A Background-priority callback stops the frame, so PushFrame runs a nested message
            // loop. That loop first processes queued work of higher priority, such as input and
            // rendering, and returns once the callback runs.
            DispatcherFrame frame = new DispatcherFrame();
            var asyncOp = Dispatcher.CurrentDispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    exitFrameCallback,
                    frame);

            Dispatcher.PushFrame(frame);

            // If the background operations haven't completed yet, abort them.
            if (asyncOp.Status != DispatcherOperationStatus.Completed)
                asyncOp.Abort();
        }

        private static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

        private static object ExitFrame(object state)
        {
            (state as DispatcherFrame).Continue = false;
            return null;
        }
    }
}
