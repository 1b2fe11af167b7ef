/*
 * Undo contract: an executed command can be reverted through UnExecute.
 */
namespace MovieMaker.Bll.UndoRedo
{
    public interface IExecuteCommand
    {
        void UnExecute();
    }
}
