/*
 * Fills a card inspect dialog: a card is placed in the placeholder with its title, class and type
 * nameplates, upgrade progress text and one keyword entry per keyword on its view. For upgradeable
 * cards, the two upgrade variants are also created from their prefabs into two slots.
 * SetFromActiveState works from a card in combat: it shows a clean copy, and takes upgrade usage
 * from the owner's live card list. SetFromInactiveState works from the deck definition and saved
 * deck data, and places the given instance itself. Both go through SetCommon and then
 * SetUpgradeCards, and every displayed card is laid out by InitCardInstance.
 */
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat.Players;
using Agents.UI.Components;
using CALRIVAN;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Agents.HeistEvents.Combat
{
    public class CardInspectControl : DialogControl
    {
        public Transform cardPlaceholder;
        public Translate titleTranslate;
        public GameObject classAndTypeGO;
        public Nameplate classNameplate;
        public Nameplate typeNameplate;
        public GameObject upgradeParent;
        public RectTransform upgradeProgress;
        public TMP_Text progressText;
        public Transform keywordParent;
        public GameObject keywordPrefab;
        public GameObject upgradeVariants;
        public Transform upgradeSlot1;
        public Transform upgradeSlot2;

        /// <summary>
        /// The caller supplies the usage count for the main card. For each upgrade, the count comes
        /// from the owner's matching in-play card if one exists; otherwise FindIndex returns -1 and
        /// the definition's UsageCount is used.
        /// </summary>
        public void SetFromActiveState(CardInstanceControl cardInstance, int cardUsage)
        {
            var cardInstanceControl = cardInstance.CleanCopy(cardPlaceholder);
            var owner = cardInstance.ObtainStats().owner;

            SetCommon(cardInstanceControl, cardUsage);
            if (cardInstance.ObtainStats().Upgradeable())
            {
                var controls = owner.CardsControl().AllCards();
                // Reading upgradeIds[0] and upgradeIds[1] means any Upgradeable card needs at
                // least two upgrade ids.
                var upgrade1Id = cardInstanceControl.ObtainStats().upgradeIds[0];
                var upgrade1Definition = owner.GetDeckDefinition().ById(upgrade1Id);
                var upgrade1 = Instantiate(upgrade1Definition.cardPrefab, upgradeSlot1);
                upgrade1.AfterInstantiate(upgrade1Definition.cardPrefab);
                var upgrade1Index = controls.FindIndex(card => card.cardId == upgrade1Id);
                var upgrade1Usage = upgrade1Index < 0 ? upgrade1Definition.UsageCount : controls[upgrade1Index].ObtainStats().cardUsage;

                var upgrade2Id = cardInstanceControl.ObtainStats().upgradeIds[1];
                var upgrade2Definition = owner.GetDeckDefinition().ById(upgrade2Id);
                var upgrade2 = Instantiate(upgrade2Definition.cardPrefab, upgradeSlot2);
                upgrade2.AfterInstantiate(upgrade2Definition.cardPrefab);
                var upgrade2Index = controls.FindIndex(card => card.cardId == upgrade2Id);
                var upgrade2Usage = upgrade2Index < 0 ? upgrade2Definition.UsageCount : controls[upgrade2Index].ObtainStats().cardUsage;

                SetUpgradeCards(upgrade1, upgrade1Usage, upgrade2, upgrade2Usage);
            }
        }

        /// <summary>
        /// Every usage count here comes from the saved deck data for the card's deck, so no usage
        /// argument is needed. The instance passed in is reparented into the placeholder rather
        /// than copied.
        /// </summary>
        public void SetFromInactiveState(CardInstanceControl cardInstance)
        {
            var deckDefinition = MainControl.GetDeckDefinition(cardInstance.ObtainStats().deckId);
            var deckData = MainControl.CurrentProgressScope().GetDeckData(cardInstance.ObtainStats().deckId);
            var playerCardDefinitionData = deckData.ById(cardInstance.cardId);

            SetCommon(cardInstance, playerCardDefinitionData.usageCount);
            if (cardInstance.ObtainStats().Upgradeable())
            {
                var upgrade1Id = cardInstance.ObtainStats().upgradeIds[0];
                var upgrade1Definition = deckDefinition.ById(upgrade1Id);
                var upgrade1 = Instantiate(upgrade1Definition.cardPrefab, upgradeSlot1);
                upgrade1.AfterInstantiate(upgrade1Definition.cardPrefab);
                var upgrade1Data = deckData.ById(upgrade1Id);

                var upgrade2Id = cardInstance.ObtainStats().upgradeIds[1];
                var upgrade2Definition = deckDefinition.ById(upgrade2Id);
                var upgrade2 = Instantiate(upgrade2Definition.cardPrefab, upgradeSlot2);
                upgrade2.AfterInstantiate(upgrade2Definition.cardPrefab);
                var upgrade2Data = deckData.ById(upgrade2Id);

                SetUpgradeCards(upgrade1, upgrade1Data.usageCount, upgrade2, upgrade2Data.usageCount);
            }
        }

        /// <summary>
        /// Shared setup for the main card, run before any upgrade cards are added.
        /// </summary>
        private void SetCommon(CardInstanceControl cardInstance, int cardUsage)
        {
            InitCardInstance(cardInstance, cardUsage, cardPlaceholder);
            // The card's own tooltip is switched off so it does not pop up over the dialog.
            cardInstance.ObtainView().tooltip = false;
            cardInstance.ObtainView().ToggleTooltip(false, true);

            var stats = cardInstance.ObtainStats();
            titleTranslate.SetTextId(cardInstance.TitleId());

            // A class is shown when its string is non-empty. A type is shown only when the
            // translation table has an entry under the type's name. The shared container is hidden
            // when neither applies.
            var hasCardClass = !string.IsNullOrEmpty(stats.cardClass);
            var hasCardType = I18n.translation.cards.types.ContainsKey(stats.type.ToString());
            classAndTypeGO.SetActive(hasCardClass || hasCardType);

            classNameplate.gameObject.SetActive(hasCardClass);
            if (hasCardClass) classNameplate.SetTextId("cards.classes." + stats.cardClass);
            typeNameplate.gameObject.SetActive(hasCardType);
            if (hasCardType) typeNameplate.SetTextId("cards.types." + stats.type);

            if (cardInstance.ObtainStats().Upgradeable())
            {
                // Reads the usage just assigned by InitCardInstance, capped at the limit. For
                // example, usage 3 with limit 5 shows "3/5", and usage 7 shows "5/5".
                progressText.text = $"{Mathf.Min(stats.cardUsage, stats.upgradeLimit)}/{stats.upgradeLimit}";
                upgradeVariants.SetActive(true);
            }
            else {
                upgradeParent.SetActive(false);
                upgradeVariants.SetActive(false);
            }

            // The keyword name is lower-cased to build its text ids. The prefab's child 0 gets the
            // title id and child 1 the description id.
            foreach (var keyword in cardInstance.ObtainView().keywords) {
                var keywordGO = Instantiate(keywordPrefab, keywordParent);
                var keywordString = keyword.ToString().ToLower();
                keywordGO.transform.GetChild(0).GetComponent<Translate>().SetTextId("cards.keywords." + keywordString + ".title");
                keywordGO.transform.GetChild(1).GetComponent<Translate>().SetTextId("cards.keywords." + keywordString + ".description");
            }
        }

        /// <summary>
        /// Both variants are only for display: their selectables are made non-interactable after
        /// layout.
        /// </summary>
        private void SetUpgradeCards(CardInstanceControl upgrade1, int upgrade1Usage,
            CardInstanceControl upgrade2, int upgrade2Usage)
        {
            InitCardInstance(upgrade1, upgrade1Usage, upgradeSlot1);
            upgrade1.ObtainView().selectable.interactable = false;

            InitCardInstance(upgrade2, upgrade2Usage, upgradeSlot2);
            upgrade2.ObtainView().selectable.interactable = false;
        }

        /// <summary>
        /// Resets a card for static display in the given parent. SetParent with false keeps local
        /// values, so scale, docked position, glow, alpha and visibility are then set explicitly.
        /// cardUsage is assigned last, after UpdateView.
        /// </summary>
        private void InitCardInstance(CardInstanceControl card, int cardUsage, Transform parent)
        {
            card.transform.SetParent(parent, false);
            card.transform.localScale = Vector3.one;
            card.ObtainView().SetSizeNormal();
            card.ObtainView().SetDockedPosition(Vector3.zero, Vector3.zero, Vector3.zero, false);
            card.ObtainView().SetGlowColor(CardInstanceView.GlowColor.None);
            card.ObtainView().SetFrontAlpha(1f);
            card.ObtainView().Visibility(true);
            card.ObtainView().UpdateView();
            card.ObtainStats().cardUsage = cardUsage;
        }
    }
}
