/*
 * Exposes starting and finishing an intermission event as instance methods that pass the event id
 * straight to MainControl.
 */
using CALRIVAN.Generics;

namespace Agents.Common
{
    public class IntermissionControl : Control
    {
        public void StartIntermissionEvent(string eventId)
        {
            MainControl.StartIntermissionEvent(eventId);
        }

        public void FinishIntermissionEvent(string eventId)
        {
            MainControl.FinishIntermissionEvent(eventId);
        }
    }
}
