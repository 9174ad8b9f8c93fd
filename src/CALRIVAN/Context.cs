/*
 * Unity component exposing a combat state field to other code.
 */
using UnityEngine;

namespace CALRIVAN {
    public class Context : MonoBehaviour {
        public Agents.HeistEvents.Combat.CombatState combatState;
    }
}
