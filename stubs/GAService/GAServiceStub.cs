// Stand-in for the editor's analytics service (IGAService): records and sends nothing.
using MovieMaker.GAService.ITF;
using MovieMaker.GAService.Models;

namespace MovieMaker.GAService
{
    public class GAServiceStub : IGAService
    {
        public void RecordBehavior(BehaviorBase behavior)
        {
        }
    }
}
