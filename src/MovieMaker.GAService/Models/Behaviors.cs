/*
 * Empty behavior types to hand to IGAService.RecordBehavior; each carries no data beyond its own
 * type.
 */
namespace MovieMaker.GAService.Models
{
    public abstract class BehaviorBase
    {
    }

    public class ClipCopy : BehaviorBase
    {
    }

    public class UseZoomtimeline : BehaviorBase
    {
    }

    public class AddTrackBtnClick : BehaviorBase
    {
    }

    public class DeleteTrackBtnClick : BehaviorBase
    {
    }
}
