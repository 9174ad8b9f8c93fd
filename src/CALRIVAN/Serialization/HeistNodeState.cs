/*
 * Serializable per-node heist state holding a visibility flag and a three-step lifecycle value,
 * which Clone copies into a new instance.
 */
using System;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class HeistNodeState : ICloneable
    {
        public enum State
        {
            /// <summary>
            /// Members start at 1, so a zero value matches none of them; the field initializer
            /// below sets Inactive instead.
            /// </summary>
            Inactive = 1,
            Active = 2,
            Depleted = 3,
        }

        public bool visible;

        public State value = State.Inactive;

        public object Clone()
        {
            return new HeistNodeState
            {
                visible = visible,
                value = value
            };
        }
    }
}
