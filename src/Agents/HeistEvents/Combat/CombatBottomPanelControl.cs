/*
 * Runs the bottom combat panel for one player, owner: an AP counter with its animator, an
 * indicator of the last used card type, and an equipment caption with tooltips. UpdateStats is the
 * repeated entry point. It compares incoming stats with cached values (lastApState,
 * lastMaxApState, _lastPlayedCard, _lastEquipmentId) so animator triggers fire only on change.
 * lastUsedMode decides whether the indicator follows the last played card or the equipped item.
 * Show and Hide switch the panel through its canvas group, and the ability inspect methods open or
 * close whichever equipment tooltip is active.
 */
using System;
using Agents.Common;
using Agents.HeistEvents.Combat.Players;
using Agents.UI.Components;
using Combat;
using UnityEngine;
using TMPro;
using Agents.Common.Cards.CardInstance;
using CALRIVAN.Generics;
using VisualMockup;

namespace Agents.HeistEvents.Combat
{
    public class CombatBottomPanelControl : ChildControl<CombatControl, CombatState, Model, View>
    {
        /// <summary>
        /// Values start at 1, so an unset lastUsedMode (0) reaches the default case in UpdateStats
        /// and throws.
        /// </summary>
        public enum Mode
        {
            CardType = 1,
            Equipment = 2
        }

        /// <summary>
        /// Animator parameter hashes are computed once and shared by all instances.
        /// </summary>
        private static readonly int Active = Animator.StringToHash("Active");
        private static readonly int Replenish = Animator.StringToHash("Replenish");
        private static readonly int Change = Animator.StringToHash("Change");
        public CanvasGroup mainCanvasGroup;

        /// <summary>
        /// Caches of the last values shown, compared by reference and by string equality against
        /// each incoming stats object.
        /// </summary>
        private CardInstanceControl _lastPlayedCard;
        private string _lastEquipmentId;

        public GameObject apIndicator;
        public Animator apAnimator;
        public TMP_Text stateAP;

        public Animator captionBarAnimator;
        public Translate equipmentNameTranslate;
        public TMP_Text equipmentName;
        public Mode lastUsedMode;
        public Animator lastUsedType;
        /// <summary>
        /// Both start at 0, so a first update with AP 0 / MaxAP 0 fires no AP trigger.
        /// </summary>
        public int lastApState;
        public int lastMaxApState;
        public CombatPlayerControl owner;

        public TooltipControl equipmentDefaultTooltipControl;
        public TooltipControl equipmentGunTooltipControl;
        public Translate equipmentTooltipTitleTranslate;
        public TMP_Text equipmentTooltipTitle;
        public Translate equipmentTooltipTypeTranslate;
        public TMP_Text equipmentTooltipType;
        public Translate equipmentTooltipDescriptionTranslate;
        public TMP_Text equipmentTooltipDescription;

        public void Show()
        {
            mainCanvasGroup.alpha = 1f;
            mainCanvasGroup.interactable = true;
        }

        public void Hide()
        {
            mainCanvasGroup.alpha = 0f;
            mainCanvasGroup.interactable = false;
        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        public void UpdateStats(CombatPlayerControl currentMainPlayer, CombatPlayerStats stats, bool isPlayerTurn)
        {
            // The AP indicator is active only while this panel's owner is the root model's current
            // combat player.
            apAnimator.SetBool(Active, RootModel.currentCombatPlayerControl == owner);
            stateAP.text = $"{stats.AP} / {stats.MaxAP}";

            // For example, AP going from 3/3 to 2/3 fires Change. A change seen while the state is
            // TurnInit fires Replenish instead.
            if (lastApState != stats.AP || lastMaxApState != stats.MaxAP)
            {
                lastApState = stats.AP;
                lastMaxApState = stats.MaxAP;
                if (RootModel.CurrentState() == CardsBaseState.State.TurnInit)
                {
                    apAnimator.SetTrigger(Replenish);
                }
                else
                {
                    apAnimator.SetTrigger(Change);
                }
            }

            switch (lastUsedMode)
            {
                case Mode.CardType:
                    if (_lastPlayedCard != stats.LastPlayedCard)
                    {
                        _lastPlayedCard = stats.LastPlayedCard;
                        // A null last card maps to CardType.None. That keeps the caption bar off,
                        // as does another player's turn or a main player other than owner.
                        var cardType = _lastPlayedCard == null ? CardInstanceStats.CardType.None : _lastPlayedCard.ObtainStats().type;
                        UpdateLastPlayedCardIndicator(cardType, isPlayerTurn);
                        captionBarAnimator.SetBool(Active, cardType != CardInstanceStats.CardType.None && isPlayerTurn &&
                                                           currentMainPlayer == owner);
                    }

                    break;
                case Mode.Equipment:
                    var equipmentId = stats.Equipment == null ? null : stats.Equipment.equipmentId;
                    // The null check makes the no-equipment case refresh on every call, while an
                    // equipped item refreshes only when its id changes.
                    if (_lastEquipmentId != equipmentId || equipmentId == null)
                    {
                        _lastEquipmentId = equipmentId;

                        var equipmentCardType = _lastEquipmentId == null
                            ? CardInstanceStats.CardType.None
                            : stats.Equipment.Card().ObtainStats().type;

                        UpdateLastPlayedCardIndicator(equipmentCardType, isPlayerTurn);
                        UpdateEquipmentIndicator(stats);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void UpdateLastPlayedCardIndicator(CardInstanceStats.CardType type, bool isPlayerTurn)
        {
            // The trigger name is the enum member's name, so the animator needs a trigger for each
            // CardType name it can receive, including None.
            lastUsedType.SetTrigger(type.ToString());
            lastUsedType.gameObject.SetActive(isPlayerTurn);
        }

        /// <summary>
        /// Shows the default tooltip when nothing is equipped and the gun tooltip otherwise. The
        /// caption bar follows the same flag. The caption name uses cards.instances ids, while the
        /// tooltip texts use cards.equipment ids.
        /// </summary>
        public void UpdateEquipmentIndicator(CombatPlayerStats stats)
        {
            var hasEquipment = stats.Equipment != null;
            equipmentDefaultTooltipControl.gameObject.SetActive(!hasEquipment);
            equipmentGunTooltipControl.gameObject.SetActive(hasEquipment);
            captionBarAnimator.SetBool(Active, hasEquipment);

            if(!hasEquipment) return;

            var equipmentId = stats.Equipment.equipmentId;
            equipmentNameTranslate.SetTextId("cards.instances." + equipmentId + ".title");
            equipmentTooltipTitleTranslate.SetTextId("cards.equipment." + equipmentId + ".title");
            equipmentTooltipTypeTranslate.SetTextId("cards.equipment." + equipmentId + ".type");
            equipmentTooltipDescriptionTranslate.SetTextId("cards.equipment." + equipmentId + ".description");
        }

        /// <summary>
        /// The default tooltip is tried first. If neither tooltip is active and enabled, nothing
        /// opens.
        /// </summary>
        public void ShowAbilityInspect()
        {
            if(equipmentDefaultTooltipControl == null || equipmentGunTooltipControl == null) return;

            if (equipmentDefaultTooltipControl.isActiveAndEnabled)
            {
                equipmentDefaultTooltipControl.OnHover(true);
                return;
            }

            if (equipmentGunTooltipControl.isActiveAndEnabled)
            {
                equipmentGunTooltipControl.OnHover(true);
                return;
            }
        }

        /// <summary>
        /// Closes both tooltips without checking which one is active.
        /// </summary>
        public void HideAbilityInspect()
        {
            if(equipmentDefaultTooltipControl == null || equipmentGunTooltipControl == null) return;

            equipmentDefaultTooltipControl.OnHover(false);
            equipmentGunTooltipControl.OnHover(false);
        }
    }
}
