// Stand-in for the editor's property editor, the module behind the bridge paths "ModulesStatus.*"
// (SelectedClipContent, UpdatePreviewEdit): it only keeps the last payload of each.
using MovieMaker.Bridge.Models;

namespace MovieMaker.Stubs.ModulesStatus
{
    public class ModulesStatusModule
    {
        public SelectedClipContentEntity LastSelection { get; private set; }

        public UpdatePreviewEditEntity LastPreviewEdit { get; private set; }

        public ResponseEntity Handle(string method, RequestEntity request)
        {
            if (method == "SelectedClipContent")
            {
                LastSelection = request.Data as SelectedClipContentEntity;
            }
            else if (method == "UpdatePreviewEdit")
            {
                LastPreviewEdit = request.Data as UpdatePreviewEditEntity;
            }
            return new ResponseEntity { Code = 1 };
        }
    }
}
