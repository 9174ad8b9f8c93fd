/*
 * Contract for objects that receive a Message.
 */
namespace CALRIVAN.Messaging
{
    public interface MessageListener
    {
        void ReceiveMessage(Message message);
    }
}
