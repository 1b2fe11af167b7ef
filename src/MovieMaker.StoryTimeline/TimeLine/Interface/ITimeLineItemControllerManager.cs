/*
 * Contract for forwarding timeline actions: a begin, move and end group for dragging with a
 * position, plus selection, total-frame, pause, edit-activation and play-position updates.
 */
namespace MovieMaker.StoryTimeline.TimeLine.Interface
{
    /// <summary>
    /// Video元素对 Engine 命令发送管理器
    /// </summary>
    public interface ITimeLineItemControllerManager
    {
        void BeginDragTimeLine();
        void DragTimeLine(int position);
        void EndDragTimeLine();
        void UpdateSelectionEdit();
        void UpdateTotalFrame();
        void Pause();
        void ActiveEdit();
        void UpdatePlayPosition(int position);
    }
}
