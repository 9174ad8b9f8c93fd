/*
 * Heist map event with priority 0 that carries a node name. Processing passes that name to the map
 * control's objective-complete handler.
 */
using System;
using Agents.HeistMap;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class HeistMapObjectiveCompleted : HeistMapEvent
    {
        public string nodeName;

        public HeistMapObjectiveCompleted(string nodeName)
        {
            this.nodeName = nodeName;
        }

        public override int Priority() => 0;

        protected override void Process(HeistMapControl heistMapControl)
        {
            heistMapControl.EventObjectiveComplete(nodeName);
        }
    }
}
