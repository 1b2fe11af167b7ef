// Stand-in for the editor's property editor, the module behind the bridge paths "ModulesStatus.*"
// (SelectedClipContent, UpdatePreviewEdit): it answers each call and keeps nothing.
using MovieMaker.Bridge.Models;

namespace MovieMaker.Stubs.ModulesStatus
{
    public class ModulesStatusModule
    {
        public ResponseEntity Handle(string method, RequestEntity request)
        {
            return new ResponseEntity { Code = 1 };
        }
    }
}
