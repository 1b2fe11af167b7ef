using MovieMaker.GAService.Models;

namespace MovieMaker.GAService.ITF
{
    /// <summary>
    /// Analytics: records what the user does.
    /// </summary>
    public interface IGAService
    {
        void RecordBehavior(BehaviorBase behavior);
    }
}
