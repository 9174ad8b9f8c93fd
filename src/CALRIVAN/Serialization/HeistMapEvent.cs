/*
 * Base class for serializable heist map events, each reporting an integer priority. ProcessEvent
 * sets the processed flag first and then runs the subclass's Process on the map control. Clone
 * returns a shallow copy that includes the processed flag.
 */
using System;
using Agents.HeistMap;
using Agents.Main;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public abstract class HeistMapEvent : ICloneable
    {
        public bool processed;

        public abstract int Priority();

        public void ProcessEvent(MainControl mainControl, HeistMapControl heistMapControl)
        {
            processed = true;
            Process(heistMapControl);
        }

        protected abstract void Process(HeistMapControl heistMapControl);

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
