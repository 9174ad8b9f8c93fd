/*
 * Heist map event with priority 1 that carries a target node id; processing hands that id to the
 * map control's zone-unlock handler.
 */
using System;
using Agents.HeistMap;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class HeistMapZoneUnlockedEvent : HeistMapEvent
    {
        public string targetNodeId;

        public HeistMapZoneUnlockedEvent(string targetNodeId)
        {
            this.targetNodeId = targetNodeId;
        }

        public override int Priority() => 1;

        protected override void Process(HeistMapControl heistMapControl)
        {
            heistMapControl.EventZoneUnlocked(targetNodeId);
        }
    }
}
