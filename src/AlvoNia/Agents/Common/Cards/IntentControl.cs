/*
 * Holds the tooltip reference for an intent display and has no behaviour of its own.
 */
using UnityEngine;
using VisualMockup;

namespace AlvoNia.Agents.Common.Cards
{
    public class IntentControl : MonoBehaviour
    {
        public TooltipControl tooltip;
    }
}
