namespace MovieMaker.UICommon
{
    /// <summary>
    /// Sends on the one messenger, MVVMLight.Messaging.Messenger.Default.
    /// </summary>
    public static class MessengerHelper
    {
        public static void Send<TMessage>(object token, TMessage message)
        {
            MVVMLight.Messaging.Messenger.Default.Send(message, token);
        }
    }
}
