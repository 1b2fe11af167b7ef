using System.Windows;

namespace MovieMaker.UICommon.Dialog
{
    public enum ButtonType
    {
        Ok,
        OkCancel,
        YesNo
    }

    public class DialogOptions
    {
        public string DialogTitle { get; set; }
        public string DialogMessage { get; set; }
        public ButtonType Buttons { get; set; }
    }

    public interface IDialogService
    {
        /// <summary>
        /// true for Yes/OK, false for No, null when the box is closed or cancelled.
        /// </summary>
        bool? ShowMessageDialog(DialogOptions options);
    }

    public class DialogService : IDialogService
    {
        public bool? ShowMessageDialog(DialogOptions options)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => ShowMessageDialog(options));
            }
            // A YesNo box can't be closed without a choice, so it gets a Cancel button for "closed".
            MessageBoxButton button = options.Buttons == ButtonType.Ok ? MessageBoxButton.OK
                : options.Buttons == ButtonType.OkCancel ? MessageBoxButton.OKCancel : MessageBoxButton.YesNoCancel;
            switch (MessageBox.Show(options.DialogMessage ?? string.Empty, options.DialogTitle ?? string.Empty, button))
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.No:
                    return false;
                default:
                    return null;
            }
        }
    }
}
