// Stand-in for the editor's other modules behind the bridge: registers the project engine ("Project"),
// the preview player ("Preview") and the property editor ("ModulesStatus") with Entry.
using MovieMaker.Bridge;
using MovieMaker.Stubs.ModulesStatus;
using MovieMaker.Stubs.Preview;
using MovieMaker.Stubs.Project;

namespace MovieMaker.Stubs
{
    public static class EditorModules
    {
        /// <summary>
        /// Creates the three modules (a new, empty project) and registers them with Entry.
        /// </summary>
        public static void Register()
        {
            var preview = new PreviewModule();
            Entry.Instance.Register("Project", new ProjectModule(preview).Handle);
            Entry.Instance.Register("Preview", preview.Handle);
            Entry.Instance.Register("ModulesStatus", new ModulesStatusModule().Handle);
        }
    }
}
