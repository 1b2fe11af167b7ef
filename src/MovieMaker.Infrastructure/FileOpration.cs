/*
 * Shows the Windows save-file dialog and returns the chosen path, or an empty string when the user
 * cancels.
 */
using Microsoft.Win32;
using MovieMaker.Infrastructure.Interfaces;

namespace MovieMaker.Infrastructure
{
    public class FileOpration : IFileOpration
    {
        public string SaveFileByCommDialog(string initialDirectory, string filter, string title, string fileName, string defaultExt)
        {
            // A null directory or file name becomes an empty string, and AddExtension appends
            // DefaultExt when the typed name has no extension.
            var dialog = new SaveFileDialog
            {
                InitialDirectory = initialDirectory ?? string.Empty,
                Filter = filter,
                Title = title,
                FileName = fileName ?? string.Empty,
                DefaultExt = defaultExt,
                AddExtension = true
            };
            // ShowDialog returns bool?, so only an explicit true counts as a choice.
            return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
        }
    }
}
