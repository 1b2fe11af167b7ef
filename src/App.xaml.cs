/*
 * Startup wiring for the timeline app: puts one instance per service interface into
 * ApplicationServiceExtensions, registers the editor modules, then builds and shows the main
 * window with the command-line arguments. The services and modules are all in place before the
 * window is constructed.
 */
using MovieMaker.Communication.ITF;
using MovieMaker.Communication;
using MovieMaker.DependencyInjection;
using MovieMaker.GAService;
using MovieMaker.GAService.ITF;
using MovieMaker.Infrastructure;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Stubs;
using MovieMaker.UICommon;
using MovieMaker.UICommon.Dialog;
using MovieMaker.UICommon.ITF;
using System.Windows;

namespace MovieMaker.StoryTimeline
{
    /// <summary>
    /// The start: registers the services and the bridge modules, then shows the timeline window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The base call raises the Application.Startup event before any service exists.
            base.OnStartup(e);
            ApplicationServiceExtensions.AddService<ILog>(new FileLogger());
            ApplicationServiceExtensions.AddService<IPCContainer>(new FFmpegIPCContainer());
            ApplicationServiceExtensions.AddService<IDialogService>(new DialogService());
            ApplicationServiceExtensions.AddService<IFileOpration>(new FileOpration());
            ApplicationServiceExtensions.AddService<IShowModalBox>(new ShowModalBox());
            ApplicationServiceExtensions.AddService<IGAService>(new GAServiceStub());
            // Runs after every service is added, so modules registered here can look services up.
            EditorModules.Register();

            // MainWindow receives the raw arguments and opens the files once it has rendered.
            MainWindow = new MainWindow(e.Args);
            MainWindow.Show();
        }
    }
}
