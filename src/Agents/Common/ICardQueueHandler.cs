/*
 * Contract for being told that a given queue handler has ended.
 */
using CALRIVAN.Queue;

namespace Agents.Common
{
    public interface ICardQueueHandler
    {
        void QueueEnded(QueueHandler queueHandler);
    }
}
