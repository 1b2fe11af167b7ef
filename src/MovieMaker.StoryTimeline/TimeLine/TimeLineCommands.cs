/*
 * Gathers the routed commands the timeline binds to. Standard editing actions reuse the
 * ApplicationCommands instances, so their built-in input gestures and any existing bindings still
 * apply. Timeline-specific actions get their own RoutedUICommand, created once in a static field
 * and exposed through a read-only property. Every access therefore returns the same instance. That
 * matters because a CommandBinding matches its command by reference, so a new instance per access
 * would never reach its handler.
 */
using System.Windows.Input;

namespace MovieMaker.StoryTimeline.TimeLine
{
    public static class TimeLineCommands
    {
        /// <summary>
        /// Exposed as Properties further down. It is a custom command named "Edit", not
        /// ApplicationCommands.Properties.
        /// </summary>
        private static RoutedUICommand editCommand = new RoutedUICommand("Edit", "Edit", typeof(TimeLineCommands));
        public static RoutedUICommand Open => ApplicationCommands.Open;
        public static RoutedUICommand Save => ApplicationCommands.Save;
        public static RoutedUICommand Copy => ApplicationCommands.Copy;
        public static RoutedUICommand Paste => ApplicationCommands.Paste;
        public static RoutedUICommand Cut => ApplicationCommands.Cut;
        public static RoutedUICommand Properties => editCommand;
        public static RoutedUICommand Delete => ApplicationCommands.Delete;
        public static RoutedUICommand SelectAll => ApplicationCommands.SelectAll;
        public static RoutedUICommand Redo => ApplicationCommands.Redo;
        public static RoutedUICommand Undo => ApplicationCommands.Undo;
        public static RoutedUICommand Stop => ApplicationCommands.Stop;

        /// <summary>
        /// The text and the name are the same string. The text is what a menu item bound to this
        /// command shows when it sets no header of its own.
        /// </summary>
        private static RoutedUICommand splitCommand = new RoutedUICommand("Split", "Split", typeof(TimeLineCommands));
        public static RoutedUICommand Split => splitCommand;

        private static RoutedUICommand effectPropertiesCommand = new RoutedUICommand("EffectProperties", "EffectProperties", typeof(TimeLineCommands));
        public static RoutedUICommand EffectProperties => effectPropertiesCommand;

        private static RoutedUICommand deleteEffectCommand = new RoutedUICommand("DeleteEffect", "DeleteEffect", typeof(TimeLineCommands));
        public static RoutedUICommand DeleteEffect => deleteEffectCommand;

        private static RoutedUICommand deleteVisualEffectCommand = new RoutedUICommand("DeleteVisualEffect", "DeleteVisualEffect", typeof(TimeLineCommands));
        public static RoutedUICommand DeleteVisualEffect => deleteVisualEffectCommand;

        private static RoutedUICommand audioCommand = new RoutedUICommand("Audio", "Audio", typeof(TimeLineCommands));
        public static RoutedUICommand Audio => audioCommand;

        /// <summary>
        /// Like the other custom commands, this one is registered with TimeLineCommands as its
        /// owner type and has no default input gesture.
        /// </summary>
        private static RoutedUICommand autoSizeCommand = new RoutedUICommand("AutoSize", "AutoSize", typeof(TimeLineCommands)); 
        public static RoutedUICommand AutoSize => autoSizeCommand;

        private static RoutedUICommand separateCommand = new RoutedUICommand("Separate", "Separate", typeof(TimeLineCommands));
        public static RoutedUICommand Separate => separateCommand;

        private static RoutedUICommand addTextTrackCommand = new RoutedUICommand("AddTextTrack", "AddTextTrack", typeof(TimeLineCommands));
        public static RoutedUICommand AddTextTrack => addTextTrackCommand;

        private static RoutedUICommand deleteTextTrackCommand = new RoutedUICommand("DeleteTextTrack", "DeleteTextTrack", typeof(TimeLineCommands));
        public static RoutedUICommand DeleteTextTrack => deleteTextTrackCommand;

        private static RoutedUICommand deletePanAndZoomEffectCommand = new RoutedUICommand("DeletePanAndZoomEffect", "DeletePanAndZoomEffect", typeof(TimeLineCommands));
        public static RoutedUICommand DeletePanAndZoomEffect => deletePanAndZoomEffectCommand;
    }
}
