/*
 * Passes messages through MVVM Light's shared default messenger, so senders and receivers connect
 * only by message type and token.
 */
using System;

namespace MovieMaker.StoryTimeline
{
    public static class MessengerHelper
    {
        /// <summary>
        /// Takes token before message, the reverse of Messenger.Default.Send's argument order.
        /// </summary>
        public static void Send<TMessage>(object token, TMessage message)
        {
            MVVMLight.Messaging.Messenger.Default.Send(message, token);
        }
        /// <summary>
        /// 同步发消息
        /// </summary>
        public static void SendSyn<TMessage>(object token, TMessage message)
        {
            MVVMLight.Messaging.Messenger.Default.Send(message, token);
        }

        public static void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            MVVMLight.Messaging.Messenger.Default.Register(recipient, token, action);
        }

        /// <summary>
        /// Removal matches the recipient, token and action given to Register.
        /// </summary>
        public static void Unregister<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            MVVMLight.Messaging.Messenger.Default.Unregister(recipient, token, action);
        }
    }
}
