namespace MovieMaker.Communication.ITF
{
    /// <summary>
    /// IPC with the render engine's processes.
    /// </summary>
    public interface IPCContainer
    {
        bool Start(EPort port);

        void Stop(EPort port);

        CommandModel BuildCommand(MovieCommand command, object content, bool needReply);

        /// <summary>
        /// Sends the command and returns the reply ("True"/"False") when the work is done.
        /// </summary>
        string Send(EPort port, CommandModel command, int timeout);
    }
}
