/*
 * Burn effect that gives each of its owner's activated cards a redirect modifier from any target
 * to the grave, and re-adds that modifier whenever the card's modifiers update. Init registers
 * three hooks, all with the same id and priority, on the owner's played, activated and deactivated
 * queues. Activation adds a per-card hook on that card's modifier queue, and deactivation detaches
 * it. Playing a card other than the one in `card` ends the effect. Every hook forwards its payload
 * with Next.
 */
using System.Linq;
using static Agents.Common.PlayerStatsModel;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Queue.CardItems.Common.Misc;
using Logic.Turn;
using UnityEngine;

namespace CALRIVAN.Effects.Combat
{
    [System.Serializable]
    public class BurnDefinition : EffectDefinition
    {
        public UpdateQueue<CombatPlayerControl, Agents.Common.Cards.CardInstance.CardInstanceControl>.UpdateHook _cardPlayedHook;

        public UpdateQueue<CombatPlayerControl, Agents.Common.Cards.CardInstance.CardInstanceControl>.UpdateHook _cardActivatedHook;

        public UpdateQueue<CombatPlayerControl, Agents.Common.Cards.CardInstance.CardInstanceControl>.UpdateHook _cardDeactivatedHook;
        public UpdateQueue<Agents.Common.Cards.CardInstance.CardInstanceControl, object>.UpdateHook _cardModifiersUpdateHook;

        public void Init(CombatPlayerControl owner)
        {
            base.Init(owner);

            // Only one Burn is kept. When one is already present, this instance returns after
            // base.Init and registers no hooks and shows no notification.
            if (_owner.Model.CurrentEffect<BurnDefinition>() != null)
            {
                return;
            }

            _owner.Model.AddEffect(this);

            _cardPlayedHook = new(
                CombatPlayerControl.CardPlayedBurnId,
                CombatPlayerControl.CardPlayedBurnPriority,
                CardPlayedHook);

            _cardActivatedHook = new(
                CombatPlayerControl.CardPlayedBurnId,
                CombatPlayerControl.CardPlayedBurnPriority,
                CardActivatedHook);

            _cardDeactivatedHook = new(
                CombatPlayerControl.CardPlayedBurnId,
                CombatPlayerControl.CardPlayedBurnPriority,
                CardDeactivatedHook);

            _owner.cardPlayedQueue.AddHook(_cardPlayedHook);
            _owner.cardActivatedQueue.AddHook(_cardActivatedHook);
            _owner.cardDeactivatedQueue.AddHook(_cardDeactivatedHook);

            _owner.ObtainView().viewHUD.DisplayNotification("Burn");
        }

        public override void Remove()
        {
            _owner.Model.RemoveEffect(this);

            _owner.cardPlayedQueue.RemoveHook(_cardPlayedHook);
            _owner.cardActivatedQueue.RemoveHook(_cardActivatedHook);
        }

        void CardPlayedHook(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, Agents.Common.Cards.CardInstance.CardInstanceControl> queue, Agents.Common.Cards.CardInstance.CardInstanceControl payload)
        {
            // This compares by reference with the inherited `card`; even when a different card
            // ends the effect, the queue still goes on.
            if (payload != card)
            {
                Remove();
            }
            queue.Next(payload);
        }
        void CardActivatedHook(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, Agents.Common.Cards.CardInstance.CardInstanceControl> queue, Agents.Common.Cards.CardInstance.CardInstanceControl payload)
        {
            // The field is replaced on every activation, so it holds only the hook made for the
            // latest activated card, and that is the one deactivation removes.
            _cardModifiersUpdateHook = new(
                Agents.Common.Cards.CardInstance.CardInstanceControl.UpdateModifiersBurnId,
                Agents.Common.Cards.CardInstance.CardInstanceControl.UpdateModifiersBurnPriority,
                CardModifier);
            payload.updateModifiersQueue.AddHook(_cardModifiersUpdateHook);

            // The modifier is also added right away, so the card carries it without waiting for
            // its modifier queue to run.
            AddModifier(payload);

            queue.Next(payload);
        }

        void CardDeactivatedHook(CombatPlayerControl owner, UpdateQueue<CombatPlayerControl, Agents.Common.Cards.CardInstance.CardInstanceControl> queue, Agents.Common.Cards.CardInstance.CardInstanceControl payload)
        {
            payload.updateModifiersQueue.RemoveHook(_cardModifiersUpdateHook);
            queue.Next(payload);
        }

        void CardModifier(Agents.Common.Cards.CardInstance.CardInstanceControl owner, UpdateQueue<Agents.Common.Cards.CardInstance.CardInstanceControl, object> queue, object payload)
        {
            // Re-adds the burn redirect each time this card's modifier queue runs, then hands the
            // payload on.
            AddModifier(owner);
            queue.Next(payload);
        }

        void AddModifier(Agents.Common.Cards.CardInstance.CardInstanceControl card)
        {
            card.ObtainStats().AddModifier(new RedirectItem.RedirectModifier()
            {
                id = "burn",
                from = Agents.Common.ICardsControl.CardTarget.Any,
                to = Agents.Common.ICardsControl.CardTarget.Grave,
            });
        }
    }
}
