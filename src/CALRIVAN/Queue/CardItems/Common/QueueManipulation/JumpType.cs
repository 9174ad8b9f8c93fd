/*
 * Queue manipulation choice between continuing and skipping.
 */
namespace CALRIVAN.Queue.CardItems.Common.QueueManipulation
{
    public enum JumpType
    {
        Continue,
        Skip
    }
}
