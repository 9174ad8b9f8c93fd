/*
 * Sets the queue lock to lockState, which is false unless configured, and completes immediately.
 */
using Agents.Common;

namespace CALRIVAN.Queue.CardItems.Common.QueueManipulation
{
    public class QueueLock : Item
    {
        public bool lockState = false;

        public override void Process(CardsBaseState state)
        {
            state.SetQueueLock(lockState);
            state.QueueItemCompleted();
        }
    }
}
