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
        public static ProjectModule Project { get; private set; }

        public static PreviewModule Preview { get; private set; }

        public static ModulesStatusModule ModulesStatus { get; private set; }

        /// <summary>Creates the three modules (a new, empty project) and registers them with Entry.</summary>
        public static void Register()
        {
            Preview = new PreviewModule();
            Project = new ProjectModule(Preview);
            ModulesStatus = new ModulesStatusModule();
            Entry.Instance.Register("Project", Project.Handle);
            Entry.Instance.Register("Preview", Preview.Handle);
            Entry.Instance.Register("ModulesStatus", ModulesStatus.Handle);
        }
    }
}
