/*
 * Heist map event with priority 3; processing reports an increase in alertness to the map control.
 */
using System;
using Agents.HeistMap;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class HeistMapAlertnessIncreasedEvent : HeistMapEvent
    {
        public override int Priority() => 3;

        protected override void Process(HeistMapControl heistMapControl)
        {
            heistMapControl.EventAlertnessIncreased();
        }
    }
}
