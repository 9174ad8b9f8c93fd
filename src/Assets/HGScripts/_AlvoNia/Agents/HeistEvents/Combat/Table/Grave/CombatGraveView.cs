using Agents.Common;
using Agents.Common.Animation;
using Agents.Common.Cards;
using Agents.Common.Cards.CardInstance;
using Agents.SharedModelData.Combat;
using UnityEngine;
using UnityEngine.Playables;

namespace Agents.HeistEvents.Combat.Table.Grave
{
    public class CombatGraveView : Agents.Common.Cards.GraveView{}
}
