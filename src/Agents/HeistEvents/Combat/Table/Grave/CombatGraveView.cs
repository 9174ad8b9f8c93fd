/*
 * Combat grave view, with no members beyond the shared grave view.
 */
using Agents.Common;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using UnityEngine;
using UnityEngine.Playables;

namespace Agents.HeistEvents.Combat.Table.Grave
{
    public class CombatGraveView : Agents.Common.Cards.GraveView{}
}
