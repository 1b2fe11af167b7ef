namespace MovieMaker.Infrastructure.Interfaces
{
    public interface IUserOperateData
    {
    }

    public interface IFileOpration
    {
        /// <summary>
        /// The chosen file, or an empty string when the user cancels.
        /// </summary>
        string SaveFileByCommDialog(string initialDirectory, string filter, string title, string fileName, string defaultExt);
    }
}
