/*
 * Hacking screen view that writes the current turn value into its turn indicator text.
 */
using Agents.Common;
using Agents.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Logic.Player;
using CALRIVAN.Generics;
using VisualMockup;

namespace Agents.HeistEvents.Hacking
{
    public class HackingView : View
    {
        public TextMeshProUGUI currentTurnIndicatorTMP;

        public void UpdateTurn(int turnLimit, int currentTurn)
        {
            currentTurnIndicatorTMP.text = currentTurn.ToString();
        }
    }
}
