using System.Threading.Tasks;

namespace MovieMaker.UICommon.ITF
{
    public interface IShowModalBox
    {
        /// <summary>
        /// Shows a modal box with the message until the work is done.
        /// </summary>
        void ShowModal(string message, Task work);
    }
}
