/*
 * Tracks pointer hover and sets the attached Image's alpha: 0.75 while hovered and the combat
 * state has an activated card, 0.5 otherwise.
 */
using Agents.HeistEvents.Combat;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlvoNia
{
    public class GarbageScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public bool hover;
        public CombatState combatState;
        public void OnPointerEnter(PointerEventData eventData)
        {
            hover = true;
            UpdateBackground();
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            hover = false;
            UpdateBackground();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

        public void UpdateBackground()
        {
            var alpha = GetComponent<Image>().color;
            // combatState uses Unity's object truth test, so a missing or destroyed state gives
            // 0.5.
            alpha.a = combatState && combatState.ActivatedCard() != null && hover ? .75f : .5f;
            GetComponent<Image>().color = alpha;
        }
    
    }
}
