/*
 * Base content control that gives each view the registered logger and, when a subclass overrides
 * VMType, a new instance of that type as DataContext.
 */
using MovieMaker.DependencyInjection;
using MovieMaker.LogFactory.ITF;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MovieMaker.StoryTimeline.TimeLine
{
    /// <summary>
    /// 视图基类: 以 VMType 的实例作为 DataContext
    /// </summary>
    public class ContentView : ContentControl
    {
        protected ILog m_logger;

        protected virtual Type VMType
        {
            get { return null; }
        }

        public ContentView()
        {
            m_logger = ApplicationServiceExtensions.GetService<ILog>(Application.Current);
            // VMType is called from this constructor before any subclass constructor body, so an
            // override must not depend on subclass fields set there; the type needs a public
            // parameterless constructor.
            if (VMType != null)
            {
                DataContext = Activator.CreateInstance(VMType);
            }
        }
    }
}
