/*
 * Adds nothing to PlayerController, so every hook keeps its base behaviour.
 */
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;
using AlvoNia.Agents.Common.Cards;
using UnityEngine;
using UnityEngine.UI;

namespace Logic.Player
{
    public class HumanPlayerController : PlayerController
    {
    }
}
