using UnityEngine.UI;

namespace Agents.HeistEvents.Combat.EncounterResult
{
    public class EventResultControl : CALRIVAN.Generics.ScreenControl
    {
        /// <summary>
        /// Exposes the screen's button so other code or the inspector can wire it.
        /// </summary>
        public Button mainButton;
    }
}
