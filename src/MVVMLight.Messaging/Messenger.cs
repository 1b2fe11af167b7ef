/*
 * A process-wide message bus. Each registration stores a typed action under a token. Send picks
 * every registration whose token equals the given one and whose message type accepts the sent type
 * or the sent value, then calls each one. Unregister removes matching entries. The shared list is
 * locked for every change and lookup, but actions run outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MVVMLight.Messaging
{
    /// <summary>
    /// Delivers a message to the actions registered with an equal token whose message type accepts it.
    /// </summary>
    public class Messenger
    {
        private class Registration
        {
            public object Recipient;
            public object Token;
            public Type MessageType;
            public Delegate Action;
            /// <summary>
            /// Wraps the typed action so Send can call it with an object without knowing the
            /// registered TMessage.
            /// </summary>
            public Action<object> Invoke;
        }

        private readonly List<Registration> registrations = new List<Registration>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            lock (registrations)
            {
                registrations.Add(new Registration
                {
                    Recipient = recipient,
                    Token = token,
                    MessageType = typeof(TMessage),
                    Action = action,
                    Invoke = message => action((TMessage)message)
                });
            }
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            List<Registration> targets;
            lock (registrations)
            {
                // A match is either static or by runtime type. Register<object> receives every
                // Send under its token, and Send<object> carrying a List<MaterialModel> still
                // reaches Register<List<MaterialModel>>. Equals means a null token matches only
                // null.
                targets = registrations.Where(r => Equals(r.Token, token)
                    && (r.MessageType.IsAssignableFrom(typeof(TMessage)) || r.MessageType.IsInstanceOfType(message))).ToList();
            }
            // Actions run on a snapshot taken under the lock, so an action may register or
            // unregister without changing the list being enumerated.
            foreach (Registration registration in targets)
            {
                registration.Invoke(message);
            }
        }

        public void Unregister<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            lock (registrations)
            {
                // A null action removes all of the recipient's registrations for this token and
                // exact message type. The recipient is compared by reference.
                registrations.RemoveAll(r => r.Recipient == recipient && Equals(r.Token, token)
                    && r.MessageType == typeof(TMessage) && (action == null || Equals(r.Action, action)));
            }
        }
    }
}
