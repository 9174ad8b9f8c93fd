/*
 * Empty base type for payloads sent through Messenger channels; it carries no data.
 */
namespace CALRIVAN.Messaging {
    public class Message {
        public Message() {
        }
    }
}
