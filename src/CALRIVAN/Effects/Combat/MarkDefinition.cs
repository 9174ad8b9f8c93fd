/*
 * Mark effect whose only role here is to be present on the model. A second Init while one is
 * active returns early without a notification, and Stealth removes it.
 */
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Queue.CardItems.Common.Misc;

namespace CALRIVAN.Effects.Combat
{
    [System.Serializable]
    public class MarkDefinition : EffectDefinition
    {
        public void Init(CombatPlayerControl owner)
        {
            base.Init(owner);

            if (owner.Model.CurrentEffect<MarkDefinition>() != null)
            {
                return;
            }

            owner.Model.AddEffect(this);
            owner.ObtainView().viewHUD.DisplayNotification("Mark");
        }

        public override void Remove()
        {
            _owner.Model.RemoveEffect(this);
        }
    }
}
