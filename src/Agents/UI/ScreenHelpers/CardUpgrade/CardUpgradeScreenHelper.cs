/*
 * Screen where the player picks one of two upgrades of a card. InitUpgrade creates the original
 * card and its two upgrade cards from the deck definition as face-up views that cannot be clicked.
 * PickLeft and PickRight accept only the first choice: they send an analytics event and play that
 * side's timeline. When the timeline stops, Dismiss returns an UpgradeCompleteResult holding the
 * original and chosen card ids. While the screen is resumed, Cancel closes it without a result
 * unless a side is already chosen, and control-scheme changes update the cursor mode.
 */
using Agents.Common.Cards.CardInstance;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;

namespace Agents.UI.ScreenHelpers.CardUpgrade
{
    public class CardUpgradeScreenHelper : ScreenControl
    {
        /// <summary>
        /// Handed to the screen beneath through DismissHelperScreen, naming the card that was
        /// upgraded and the card it became.
        /// </summary>
        public class UpgradeCompleteResult : ScreenResult
        {
            public string upgradeFromId;
            public string upgradeToId;
        }

        /// <summary>
        /// Stays None until a pick; it blocks repeated picks and cancel.
        /// </summary>
        private enum UpgradeSide
        {
            None,
            Left,
            Right
        }

        public Transform originalPlaceholder;
        public Transform upgradeLeftPlaceholder;
        public Transform upgradeRightPlaceholder;
        
        public CardInstanceControl originalCard;
        public CardInstanceControl leftCard;
        public CardInstanceControl rightCard;
        
        public Animator animator;
        public PlayableDirector leftPD;
        public PlayableDirector rightPD;

        private LootItemCardUpgrade _upgrade;
        private UpgradeSide _side;

        public override void OnResume(ScreenResult result = null)
        {
            base.OnResume(result);
            InputActions().FindAction("UI/Cancel").performed += OnCancelAction;
            MainControl.MainPlayerInput().onControlsChanged += OnControlsChanged;
        }

        public override void OnPause()
        {
            base.OnPause();
            InputActions().FindAction("UI/Cancel").performed -= OnCancelAction;
            MainControl.MainPlayerInput().onControlsChanged -= OnControlsChanged;
        }

        public void InitUpgrade(LootItemCardUpgrade upgrade)
        {
            var deckDefinition = MainControl.GetDeckDefinition(upgrade.deckId);
            originalCard = Instantiate<CardInstanceControl>(deckDefinition.ById(upgrade.cardId).cardPrefab,
                originalPlaceholder);
            originalCard.AfterInstantiate(deckDefinition.ById(upgrade.cardId).cardPrefab);
            // Each card gets the same steps: front face visible at full alpha, view shown, input
            // off, then UpdateView last so the view reflects the new stats.
            originalCard.ObtainStats().visibleFront = true;
            originalCard.ObtainView().SetFrontAlpha(1f);
            originalCard.ObtainView().Visibility(true);
            originalCard.SetInteractable(false);
            originalCard.ObtainView().UpdateView();

            // The original's stats must list at least two upgrade ids; index 0 goes to the left
            // slot and index 1 to the right slot.
            var upgradedPrefab1 = deckDefinition.ById(originalCard.ObtainStats().upgradeIds[0]).cardPrefab;
            leftCard = Instantiate<CardInstanceControl>(upgradedPrefab1, upgradeLeftPlaceholder);
            leftCard.AfterInstantiate(upgradedPrefab1);
            leftCard.ObtainStats().visibleFront = true;
            leftCard.ObtainView().SetFrontAlpha(1f);
            leftCard.ObtainView().Visibility(true);
            leftCard.SetInteractable(false);
            leftCard.ObtainView().UpdateView();

            var upgradedPrefab2 = deckDefinition.ById(originalCard.ObtainStats().upgradeIds[1]).cardPrefab;
            rightCard = Instantiate<CardInstanceControl>(upgradedPrefab2, upgradeRightPlaceholder);
            rightCard.AfterInstantiate(upgradedPrefab2);
            rightCard.ObtainStats().visibleFront = true;
            rightCard.ObtainView().SetFrontAlpha(1f);
            rightCard.ObtainView().Visibility(true);
            rightCard.SetInteractable(false);
            rightCard.ObtainView().UpdateView();

            // Resetting the side lets a newly initialised upgrade be picked.
            _side = UpgradeSide.None;
            _upgrade = upgrade;
        }

        public void PickRight()
        {
            lock (this)
            {
                // Later calls return here, so analytics and the timeline run only once per
                // InitUpgrade.
                if (_side != UpgradeSide.None)
                {
                    return;
                }

                //Send an analytics event to track the card upgrade selection
                SendAnalytics(originalCard.cardId, rightCard.cardId);

                rightPD.Play();
                // Dismiss runs when the timeline stops, so the result is returned only after the
                // pick animation ends.
                rightPD.stopped += _ =>
                {
                    Dismiss();
                };
                _side = UpgradeSide.Right;
            }
        }

        public void PickLeft()
        {
            lock (this)
            {
                if (_side != UpgradeSide.None)
                {
                    return;
                }

                //Send an analytics event to track the card upgrade selection
                SendAnalytics(originalCard.cardId, leftCard.cardId);

                leftPD.Play();
                leftPD.stopped += _ =>
                {
                    Dismiss();
                };
                _side = UpgradeSide.Left;
            }
        }

        /// <summary>
        /// upgradeToId is the left card's id only for Left; any other side, including None, gives
        /// the right card's id. upgradeFromId comes from the upgrade record, while the analytics
        /// event uses the spawned original card's id.
        /// </summary>
        public void Dismiss()
        {
            MainControl.DismissHelperScreen(new UpgradeCompleteResult()
            {
                upgradeFromId = _upgrade.cardId,
                upgradeToId = _side == UpgradeSide.Left ? leftCard.cardId : rightCard.cardId
            });
        }

        private void SendAnalytics(string originalCardId, string upgradedCardId)
        {
            var analyticsService = Unity.Services.Analytics.AnalyticsService.Instance;
            // Sends a "cardUpgrade" custom event to Unity Analytics with the original and chosen
            // card ids as parameters.
            analyticsService.CustomData("cardUpgrade", new System.Collections.Generic.Dictionary<string, object>()
            {
                {"itemId", originalCardId},
                {"upgradedToId", upgradedCardId}
            });
        }

        private void OnControlsChanged(PlayerInput obj)
        {
            UpdateCursor();
        }

        private void UpdateCursor()
        {
            // Only the "Gamepad" and "Keyboard&Mouse" scheme names are handled; any other name, or
            // null, throws.
            switch (MainControl.MainPlayerInput().currentControlScheme)
            {
                case "Gamepad":
                    MainControl.Cursor().SetCursorMode(false, false, false);
                    break;
                case "Keyboard&Mouse":
                    MainControl.Cursor().SetCursorMode(true, true, true);
                    break;
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException();
            }
        }
        
        private void OnCancelAction(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext)
        {
            // Callbacks outside the press frame are ignored. After a pick, cancel is ignored so
            // the timeline can finish and return its result.
            if (!callbackContext.action.WasPressedThisFrame() || _side != UpgradeSide.None)
            {
                return;
            }
            
            // Closes the screen without an UpgradeCompleteResult.
            MainControl.DismissHelperScreen();
        }
    }
}
