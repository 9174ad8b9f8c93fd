/*
 * Holds one player's observable state. Each property setter stores the value, logs the old and new
 * value, and raises OnStatsChange with the whole model, even when the value did not change.
 * EffectDefinition is the base for timed effects, which take their owner through Init and remove
 * themselves via the owner's model.
 */
using System;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Generics;
using CALRIVAN.Queue.CardItems.Combat.Basic;
using UnityEngine;

namespace Agents.Common {
    public class PlayerStatsModel : Model {
        public delegate void OnStatsChangeDelegate(PlayerStatsModel stats);

        /// <summary>
        /// Private, so listeners can only attach through the Subscribe and Unsubscribe methods.
        /// Only the property setters and InvokeStatsChange raise it.
        /// </summary>
        private event OnStatsChangeDelegate OnStatsChange;
        public string nickName;
        public CardsBaseState.Side side;
        [SerializeField] protected bool current;
        [SerializeField] protected bool hovered;
        [SerializeField] protected bool interactable;
        [SerializeField] protected bool selected;
        /// <summary>
        /// A plain field: writing it raises no change notification.
        /// </summary>
        [SerializeField] public bool alive;
        [SerializeField] protected EquipmentItem equipment;
        [SerializeField] protected CardInstanceControl lastPlayedCard;
        [SerializeField] protected System.Collections.Generic.List<EffectDefinition> effects = new System.Collections.Generic.List<EffectDefinition>();
        /// <summary>
        /// The hand size CardsControl draws up to, both when the hand is set up and when balancing
        /// it at end of turn.
        /// </summary>
        public int handSize;

        public void InvokeStatsChange() {
            OnStatsChange?.Invoke(this);
        }

        public void SubscribeStatsChange(OnStatsChangeDelegate del) {
            OnStatsChange += del;
        }

        public void UnsubscribeStatsChange(OnStatsChangeDelegate del) {
            OnStatsChange -= del;
        }

        /// <summary>
        /// Changing Current also clears the last played card through the field directly.
        /// Subscribers therefore get a single notification with it already null.
        /// </summary>
        public bool Current {
            get => current;
            set {
                var oldCurrent = current;
                current = value;
                lastPlayedCard = null;
                Debug.Log($"Player stats change / {nickName} / Current / {oldCurrent} -> {current}");
                InvokeStatsChange();
            }
        }

        public bool Hovered {
            get => hovered;
            set {
                var oldHovered = hovered;
                hovered = value;
                Debug.Log($"Player stats change / {nickName} / Hovered / {oldHovered} -> {hovered}");
                InvokeStatsChange();
            }
        }

        public bool Interactable {
            get => interactable;
            set {
                var oldInteractable = interactable;
                interactable = value;
                Debug.Log($"Player stats change / {nickName} / Selectable / {oldInteractable} -> {interactable}");
                InvokeStatsChange();
            }
        }

        public bool Selected {
            get => selected;
            set {
                var oldSelected = selected;
                selected = value;
                Debug.Log($"Player stats change / {nickName} / Selected / {oldSelected} -> {selected}");
                InvokeStatsChange();
            }
        }

        public CardInstanceControl LastPlayedCard {
            get => lastPlayedCard;
            set {
                var oldCard = lastPlayedCard;
                lastPlayedCard = value;
                Debug.Log($"Player stats change / {nickName} / Last played card / {oldCard} -> {lastPlayedCard}");
                InvokeStatsChange();
            }
        }

        public EquipmentItem Equipment {
            get => equipment;
            set {
                var oldEquipment = equipment;
                equipment = value;
                Debug.Log($"Player stats change / {nickName} / Equipment / {oldEquipment} -> {equipment}");
                InvokeStatsChange();
            }
        }

        /// <summary>
        /// Returns the live list; adding or removing effects through it raises no change
        /// notification.
        /// </summary>
        public System.Collections.Generic.List<EffectDefinition> Effects() {
            return effects;
        }

        [Serializable]
        public abstract class EffectDefinition {
            public int points;
            public int turns;
            public CardInstanceControl card;
            protected CombatPlayerControl _owner;

            /// <summary>
            /// Remove relies on this owner, so Init has to run before an effect is removed.
            /// </summary>
            protected void Init(CombatPlayerControl owner) {
                _owner = owner;
            }

            public virtual void Remove() => _owner.Model.RemoveEffect(this);
        }
    }
}
