/*
 * Heist map event with priority 2 that carries a stage name and a major flag; processing passes
 * both unchanged to the map control.
 */
using System;
using Agents.HeistMap;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class HeistMapStageChangeEvent : HeistMapEvent
    {
        public string stage;
        public bool major;

        public HeistMapStageChangeEvent(string stage, bool major)
        {
            this.stage = stage;
            this.major = major;
        }

        public override int Priority() => 2;

        protected override void Process(HeistMapControl heistMapControl)
        {
            heistMapControl.EventStageChanged(stage, major);
        }
    }
}
