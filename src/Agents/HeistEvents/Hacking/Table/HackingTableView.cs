/*
 * Table view for hacking: it shows deck and discard counts, the memory bar and two timeline
 * messages, one for turn start and one for a node that already has a virus. Each message is played
 * and made visible. Its director's stopped event, hooked only while the view is enabled, hides the
 * message again; for the turn message it also fires the stored callback so the turn flow
 * continues.
 */
using System.Collections;
using Agents.Common;
using Agents.HeistEvents.Combat;
using Agents.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Agents.HeistEvents.Hacking.Table
{
    public class HackingTableView : TableManipulatorView<HackingTableControl,HackingPlayerModel>
    {
        // Status panel
        public TextMeshProUGUI stateDeckTMP;
        public TextMeshProUGUI stateGarbageTMP;
        private Coroutine _turnEndAnimation;
        private Animation.Callback _turnInitAnimationCallback;

        public PlayableDirector messageTurn;
        public Translate messageTurnTranslate;
        private const float TurnSwitchAnimationDuration = 1;
        public Translate memoryTranslate;
        public LayoutElement memoryUsedLayoutElement;
        public LayoutElement memoryEmptyLayoutElement;
        public LayoutElement memoryTakenLayoutElement;
        public PlayableDirector messageNodeAlreadyHasVirus;

        /// <summary>
        /// Handlers are attached on enable and removed on disable, so a disabled view receives no
        /// stopped events.
        /// </summary>
        private void OnEnable()
        {
            messageTurn.stopped += TurnInitMessageCallback;
            messageNodeAlreadyHasVirus.stopped += NodeAlreadyHasVirusMessageCallback;
        }

        private void OnDisable()
        {
            messageTurn.stopped -= TurnInitMessageCallback;
            messageNodeAlreadyHasVirus.stopped -= NodeAlreadyHasVirusMessageCallback;
        }

        /// <summary>
        /// cardsBaseState is dereferenced, so it must be passed despite its default. The text id
        /// uses singular for exactly one remaining turn and plural otherwise; for example, 3
        /// selects the plural id with count 3.
        /// </summary>
        public override void AnimateTurnInit(Animation.Callback callback, CardsBaseState cardsBaseState = null)
        {
            _turnInitAnimationCallback = callback;

            int turns = cardsBaseState.currentTurn;
            messageTurnTranslate.variables["count"] = turns.ToString();
            messageTurnTranslate.SetTextId("ui.hacking.labels.turn_init_text_"+(turns == 1 ? "singular" : "plural"));
            messageTurn.Play();
            messageTurn.GetComponent<CanvasGroup>().alpha = 1;
        }

        public void TurnInitMessageCallback(PlayableDirector director)
        {
            messageTurn.GetComponent<CanvasGroup>().alpha = 0;
            _turnInitAnimationCallback?.Invoke();
        }

        /// <summary>
        /// Turn end has no animation here: the callback runs immediately.
        /// </summary>
        public override void AnimateTurnEnd(Animation.Callback callback, CardsBaseState cardsBaseState = null)
        {
            callback.Invoke();
        }

        public override void UpdateStats(HackingPlayerModel playerStats)
        {
        }

        public override void UpdateCardsCount(int deckCount, int garbageCount)
        {
            this.stateDeckTMP.text = deckCount.ToString();
            this.stateGarbageTMP.text = garbageCount.ToString();
        }

        /// <summary>
        /// Waits about TurnSwitchAnimationDuration seconds of frame time, then one more frame,
        /// before invoking the callback.
        /// </summary>
        private IEnumerator TurnEndCoroutine(Animation.Callback callback)
        {
            for (var timer = 0f; timer < TurnSwitchAnimationDuration; timer += Time.deltaTime)
            {
                var progress = timer / TurnSwitchAnimationDuration;
                yield return null;
            }

            yield return null;
            callback.Invoke();
        }

        /// <summary>
        /// Shows the memory-full text when current equals max; otherwise it clears the text id and
        /// writes current/max. The three segments share width in proportion: used = current, taken
        /// = taken, empty = max - current - taken, and any share of zero or less is hidden.
        /// Example: current 3, max 7, taken 2 gives widths 3, 2 and 2.
        /// </summary>
        public void UpdateMemory(int current, int max, int taken)
        {
            if (current == max)
            {
                memoryTranslate.SetTextId("ui.hacking.labels.memory_full");
            }
            else
            {
                memoryTranslate.SetTextId("");
                memoryTranslate.GetComponent<TMP_Text>().text = $"{current}/{max}";
            }

            int used = current;
            int empty = max - current - taken;

            memoryUsedLayoutElement.gameObject.SetActive(used > 0);
            memoryUsedLayoutElement.flexibleWidth = used;
            memoryEmptyLayoutElement.gameObject.SetActive(empty > 0);
            memoryEmptyLayoutElement.flexibleWidth = empty;
            memoryTakenLayoutElement.gameObject.SetActive(taken > 0);
            memoryTakenLayoutElement.flexibleWidth = taken;
        }

        public void ShowNodeHasVirusMessage()
        {
            messageNodeAlreadyHasVirus.Play();
            messageNodeAlreadyHasVirus.GetComponent<CanvasGroup>().alpha = 1;
        }
        
        private void NodeAlreadyHasVirusMessageCallback(PlayableDirector director)
        {
            messageNodeAlreadyHasVirus.GetComponent<CanvasGroup>().alpha = 0;
        }
    }
}
