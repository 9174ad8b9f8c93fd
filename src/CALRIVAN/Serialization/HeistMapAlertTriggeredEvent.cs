/*
 * Heist map event with priority 4; processing tells the map control that an alert was triggered.
 */
using System;
using Agents.HeistMap;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class HeistMapAlertTriggeredEvent : HeistMapEvent
    {
        public override int Priority() => 4;

        protected override void Process(HeistMapControl heistMapControl)
        {
            heistMapControl.EventAlertTriggered();
        }
    }
}
