/*
 * Injury effect that draws injury cards for the owner. A single Injury effect per owner
 * accumulates the points and the list of generated cards.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat;
using Agents.HeistEvents.Combat.Players;

namespace CALRIVAN.Effects.Combat
{
    public class InjuryDefinition : EffectDefinition
    {
        public List<CardInstanceControl> injuryCards = new ();

        public void Init(CombatPlayerControl owner, CombatState state, Animation.Callback callback)
        {   
            Init(owner);

            var injury = owner.Model.Effects().OfType<InjuryDefinition>().FirstOrDefault();
            if (injury == null)
            {
                owner.Model.AddEffect(this);
                injury = this;
            }
            else
            {
                injury.points += points;
            }

            // The loop draws as many cards as this call's points, not the merged total. An
            // existing Injury of 3 plus a new one of 2 becomes 5 and draws 2 cards, which are
            // recorded on the existing effect.
            for (int i = 0; i < points; i++)
            {
                var injuryCardInstance = owner.GenerateCard(owner.commonCards.ById("injury"), state);
                owner.CardsControl().EvtDrawCard(injuryCardInstance, callback);
                injury.injuryCards.Add(injuryCardInstance);
            }
            
            owner.Model.InvokeStatsChange();

            owner.ObtainView().viewHUD.DisplayNotification("Injury");
        }
    }
}
