/*
 * Process-wide mediator that maps channel names to listener lists and delivers a message to each
 * listener in a channel in subscription order. The single instance is created lazily on first
 * access.
 */
using System;
using System.Collections.Generic;

namespace CALRIVAN.Messaging {
    // singleton to allow mediator behavior
    public sealed class Messenger {
        private Messenger() { }
        private static readonly Lazy<Messenger> Lazy = new Lazy<Messenger> (() => new Messenger());
        public static Messenger Instance => Lazy.Value;

        private readonly Dictionary<string, List<MessageListener>> _channels = new();

        public void Send(string channelName, Message message) {
            if (!_channels.ContainsKey(channelName)) {
                // A channel exists only after some Subscribe call, so sending before that throws.
                // After the last Unsubscribe the channel stays, and Send simply loops over an
                // empty list.
                throw new Exception("Invalid channel");
            }

            // The list is enumerated directly, so a listener that subscribes or unsubscribes on
            // this channel during delivery changes the list mid-loop and List enumeration throws.
            foreach (MessageListener listener in _channels[channelName]) {
                listener.ReceiveMessage(message);
            }
        }

        public void Subscribe(string channel, MessageListener listener)
        {
            if (!_channels.ContainsKey(channel))
            {
                _channels.Add(channel, new List<MessageListener>());
            }
            // Duplicates are not filtered: a listener added twice gets each message twice, and one
            // Unsubscribe removes only one entry.
            _channels[channel].Add(listener);
        }
        
        public void Unsubscribe(string channel, MessageListener listener)
        {
            if (_channels.ContainsKey(channel))
            {
                _channels[channel].Remove(listener);
            }
        }
    }
}
