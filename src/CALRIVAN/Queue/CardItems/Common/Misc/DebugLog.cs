/*
 * Writes a fixed message to the Unity console and completes at once.
 */
using Agents.Common;
using UnityEngine;

namespace CALRIVAN.Queue.CardItems.Common.Misc
{
    public class DebugLog : Item
    {
        public override void Process(CardsBaseState state)
        {
            Debug.Log("Test Card Log");
            state.QueueItemCompleted();
        }
    }
}
