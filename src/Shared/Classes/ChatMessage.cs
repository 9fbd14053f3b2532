/*
 * Plain data record of one message: sender, receiver, content and timestamp.
 */
using System;

namespace BelraNo.Client.Shared.Classes
{
    public class ChatMessage
    {
        public string Sender { get; set; }
        public string Receiver { get; set; }
        public string Content { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
