using System;

namespace MovieMaker.UICommon
{
    /// <summary>
    /// Sends and registers on the one messenger, MVVMLight.Messaging.Messenger.Default.
    /// </summary>
    public static class MessengerHelper
    {
        public static void Send<TMessage>(object token, TMessage message)
        {
            MVVMLight.Messaging.Messenger.Default.Send(message, token);
        }

        public static void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            MVVMLight.Messaging.Messenger.Default.Register(recipient, token, action);
        }
    }
}
