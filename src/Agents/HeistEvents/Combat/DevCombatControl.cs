/*
 * Developer panel for combat. Dropdowns pick a character and a card prefab from that character's
 * deck definition, and buttons then change the chosen character's hand, last played card, AP, HP,
 * Shield and status effects. InitDev must run after the rosters in RootModel are filled: it lists
 * the characters and selects index 0, which rebuilds the card dropdown for that character. Every
 * other action works on _player and _playerCards, the character and card prefabs chosen last.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.Players;
using Animation;
using CALRIVAN.Effects.Combat;
using CALRIVAN.Generics;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Agents.HeistEvents.Combat
{
    public class DevCombatControl : ChildControl<CombatControl, CombatState, Model, View>
    {
        // Player Selector
        public TMP_Dropdown playerSelector;
        public TMP_Dropdown cardsSelector;
        public TMP_Dropdown cardsTargetSelector;
        /// <summary>
        /// Filled with humans first, then enemies, in the same order as the dropdown options, so a
        /// dropdown index selects the matching entry here.
        /// </summary>
        public List<CombatPlayerControl> players;
        private CombatPlayerControl _player;
        /// <summary>
        /// Holds prefabs from the deck definition; the add and set actions instantiate copies of
        /// them.
        /// </summary>
        private List<CardInstanceControl> _playerCards;

        // Player stats
        public TMP_InputField apInput;
        public TMP_InputField hpInput;
        public TMP_InputField shieldInput;


        public void InitDev()
        {
            InitPlayersDropdown();
        }

        private void InitPlayersDropdown()
        {
            var options = new List<string>();
            // Example: humans A and B with enemy C give options [A, B, C], and choosing index 2
            // selects C.
            foreach (var player in RootModel.humanCharacters)
            {
                players.Add(player);
                options.Add(player.name);
            }

            foreach (var enemy in RootModel.enemyCharacters)
            {
                players.Add(enemy);
                options.Add(enemy.name);
            }

            playerSelector.ClearOptions();
            playerSelector.AddOptions(options);
            playerSelector.value = 0;
            playerSelector.RefreshShownValue();
            // Called directly because setting value before the listener is attached runs no
            // callback. It needs at least one character, or indexing fails.
            UpdatePlayer(0);
            playerSelector.onValueChanged.AddListener(UpdatePlayer);
        }

        private void UpdatePlayer(int index)
        {
            _player = players[index];
            InitPlayerCardsDropdown();
        }

        private void InitPlayerCardsDropdown()
        {
            var options = new List<string>();
            _playerCards = new List<CardInstanceControl>();
            // Each option reads "cardId - type", and its index matches _playerCards.
            foreach (var card in _player.deckDefinition.cards)
            {
                _playerCards.Add(card.cardPrefab);
                options.Add(
                    $"{card.cardPrefab.cardId} - {card.cardPrefab.GetComponent<CardInstanceStats>().type}");
            }

            cardsSelector.ClearOptions();
            cardsSelector.AddOptions(options);
            cardsSelector.value = 0;

            playerSelector.RefreshShownValue();
        }

        public void ClearHand()
        {
            var player = _player;
            var hand = player.combatCardsControl.Hand();

            // Cards() is read again on every pass because RemoveCard shrinks it; each removed card
            // is also destroyed.
            while (hand.Cards().Count > 0)
            {
                var card = hand.Cards()[0];
                hand.RemoveCard(card);
                Destroy(card.gameObject);
            }
        }

        public void AddCard()
        {
            var card = _playerCards[cardsSelector.value];
            // Instantiated under the deck transform. It is then set up as face-up, owned by the
            // player and unused, registered with the table, and only then added and drawn into the
            // hand.
            var instance = Instantiate(card, _player.combatCardsControl.Deck().Transform());
            instance.AfterInstantiate(card);
            var hand = _player.combatCardsControl.Hand();
            instance.SetOwner(_player);
            instance.ObtainStats().visibleFront = true;
            instance.ObtainStats().playersCard = true;
            instance.ObtainStats().cardUsage = 0;
            instance.SetInteractable(true);
            // Named from the count before adding, so a hand of 3 gives "Card 4".
            instance.name = $"Card {hand.CardsCount() + 1}";
            RootControl.combatTableControl.RegisterCard(instance);

            hand.AddCard(instance);
            hand.DrawCard(instance);
            // Recomputes which hand cards can be played now that a card was added.
            hand.UpdateActivable();
        }

        public void SetLastPlayedCard()
        {
            var card = _playerCards[cardsSelector.value];
            var grave = _player.combatCardsControl.Garbage();
            // The copy goes straight to the discard pile and becomes LastPlayedCard. Card
            // modifiers and playability are then recomputed because they read the player's stats.
            var instance = Instantiate(card, _player.combatCardsControl.Deck().Transform());
            instance.AfterInstantiate(card);
            grave.AddCard(instance);
            grave.DiscardCard(instance);

            _player.combatCardsControl.playerStats.LastPlayedCard = instance;
            _player.combatCardsControl.UpdateCardModifiers(RootModel);
            _player.combatCardsControl.Hand().UpdateActivable();
        }


        public void SetAP()
        {
            // short.Parse throws on text that is not a number or lies outside -32768 to 32767;
            // SetHP and SetShield parse the same way.
            _player.GetComponent<CombatPlayerStats>().AP = short.Parse(apInput.text);
        }

        public void SetHP()
        {
            _player.GetComponent<CombatPlayerStats>().HP = short.Parse(hpInput.text);
        }

        public void SetShield()
        {
            _player.GetComponent<CombatPlayerStats>().Shield = short.Parse(shieldInput.text);
        }


        // Effects

        public void AddHaste()
        {
            // Haste is set with one point and no turn count, unlike most other effects here.
            new HasteDefinition
            {
                points = 1
            }.Init(_player);
        }

        public void RemoveHaste()
        {
            // Removes only the first Haste effect found; it does nothing if there is none. Toxic,
            // Slow and Payback are removed the same way.
            _player.GetComponent<CombatPlayerStats>()
                .Effects()
                .OfType<HasteDefinition>()
                .FirstOrDefault()?
                .Remove();
        }

        public void AddToxic()
        {
            new ToxicDefinition
            {
                points = 1,
                turns = 1,
            }.Init(_player);
        }

        public void RemoveToxic()
        {
            _player.GetComponent<CombatPlayerStats>()
                .Effects()
                .OfType<ToxicDefinition>()
                .FirstOrDefault()?
                .Remove();
        }

        public void AddSlow()
        {
            new SlowDefinition
            {
                points = 1,
                turns = 1,
            }.Init(_player);
        }

        public void RemoveSlow()
        {
            _player.GetComponent<CombatPlayerStats>()
                .Effects()
                .OfType<SlowDefinition>()
                .FirstOrDefault()?
                .Remove();
        }

        public void AddPayback()
        {
            new PaybackDefinition
            {
                points = 1,
                turns = 1,
            }.Init(_player);
        }

        public void RemovePayback()
        {
            _player.GetComponent<CombatPlayerStats>()
                .Effects()
                .OfType<PaybackDefinition>()
                .FirstOrDefault()?
                .Remove();
        }

        public void AddStealth()
        {
            new StealthDefinition
            {
                points = 1,
                turns = 1,
            }.Init(_player);
            // Stealth also calls OnSignalStealth on the player after the effect is applied.
            _player.OnSignalStealth();
        }

        public void RemoveStealth()
        {
            // Stealth, Stun, Burn, Bleed and Mark are looked up through Model.CurrentEffect
            // instead of scanning Effects(); a missing effect makes removal a no-op.
            var effect = _player.Model.CurrentEffect<StealthDefinition>();
            effect?.Remove();
        }

        public void AddStun()
        {
            new StunDefinition
            {
                points = 1,
                turns = 1,
            }.Init(_player);
        }

        public void RemoveStun()
        {
            var effect = _player.Model.CurrentEffect<StunDefinition>();
            effect?.Remove();
        }

        public void AddBurn()
        {
            new BurnDefinition
            {
                points = 1,
                turns = 1,
            }.Init(_player);
        }

        public void RemoveBurn()
        {
            var effect = _player.Model.CurrentEffect<BurnDefinition>();
            effect?.Remove();
        }

        public void AddBleed()
        {
            new BleedDefinition
            {
                points = 1,
                turns = 1,
            }.Init(_player);
        }

        public void RemoveBleed()
        {
            var effect = _player.Model.CurrentEffect<BleedDefinition>();
            effect?.Remove();
        }

        public void AddInjury()
        {
            new InjuryDefinition()
            {
                // Injury takes the combat state and a null third argument in its Init call.
                points = 1
            }.Init(_player, RootModel, null);
        }


        /// <summary>
        /// Removes one injury stack at a time: the last injury card goes to the grave and points
        /// drop by one. Example: 2 points go to 1 and the effect stays; 1 goes to 0 and the effect
        /// is removed.
        /// </summary>
        public void RemoveInjury()
        {
            var effect = _player.Model.CurrentEffect<InjuryDefinition>();
            if (effect == null)
            {
                return;
            }

            var lastInjury = effect.injuryCards.Last();
            _player.CardsControl().EvtMoveCardToGrave(lastInjury);
            effect.points--;

            if (effect.points == 0)
            {
                _player.Model.RemoveEffect(effect);
            }
        }

        public void AddMark()
        {
            // Mark is applied with its default field values.
            var effect = new MarkDefinition();
            effect.Init(_player);
        }

        public void RemoveMark()
        {
            var effect = _player.Model.CurrentEffect<MarkDefinition>();
            effect?.Remove();
        }
    }
}
