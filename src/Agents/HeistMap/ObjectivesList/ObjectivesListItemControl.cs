/*
 * One row in the objectives list. It sets translated title and description ids for its objective
 * and drives an animator with Complete and Selected flags. Selected is true while the row is
 * hovered, while it holds event-system selection, or while nodeSelected is set; no method in this
 * class changes nodeSelected. Hovering over or clicking the row selects the objective's map node,
 * and clicking also scrolls the map to that node.
 */
using System;
using Agents.UI.Components;
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.HeistMap.ObjectivesList
{
    public class ObjectivesListItemControl : ChildControl<HeistMapControl, Model, Model, View>, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        public HeistObjective objective;

        public Nameplate title;
        public Nameplate titleDark;

        public Sprite completedSprite;
        public Image checkImg;

        public Translate descriptionTranslate;
        public Color descriptionCompletedColor;

        public Action onPointerEnter;
        public Action onPointerExit;
        public Action onSelect;
        public Action onDeselect;
        
        private static readonly int Selected = Animator.StringToHash("Selected");
        private static readonly int Complete = Animator.StringToHash("Complete");

        public Animator animator;
        public bool hovered = false;
        public bool selected = false;
        public bool nodeSelected = false;

        private void OnEnable()
        {
            UpdateObjective();
        }

        public void SetObjective(HeistObjective objective)
        {
            this.objective = objective;
            
            // Uses the same id pattern as the node's objective tooltip, so the list row and the
            // map marker show the same text.
            var titleId = "heists." + objective.heistId + ".nodes." + objective.nodeName + ".objective_title";
            var descriptionId = "heists." + objective.heistId + ".nodes." + objective.nodeName +
                                ".objective_description"; 
            
            title.SetTextId(titleId);
            titleDark.SetTextId(titleId);
            descriptionTranslate.SetTextId(descriptionId);
        }


        public void UpdateObjective()
        {
            // Inactive rows skip the update and rely on OnEnable to re-apply it.
            if (!isActiveAndEnabled)
                return;

            animator.SetBool(Complete, objective.finished);
            // The Selected flag is driven by the same three conditions that Active() returns.
            animator.SetBool(Selected, selected || hovered || nodeSelected );
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hovered = true;
            
            // Only map nodes that are active and enabled get selected, so hidden nodes are
            // skipped.
            if (objective.node != null && objective.node.isActiveAndEnabled)
                RootControl.SetSelected(objective.node.gameObject);
            
            UpdateObjective();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hovered = false;
            // Exiting clears the event system's selection whatever it was, which also deselects
            // the map node that was picked on enter.
            EventSystem.current.SetSelectedGameObject(null);
            UpdateObjective();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (objective.node != null && objective.node.isActiveAndEnabled)
            {
                RootControl.SetSelected(objective.node.gameObject);
                // The click additionally scrolls the map so that the node's RectTransform comes
                // into view.
                RootControl.ScrollRectFocusOnTransform(objective.node.gameObject.transform as RectTransform, false);
            }         
        }

        public void OnSelect(BaseEventData eventData)
        {
            selected = true;
            UpdateObjective();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            selected = false;
            UpdateObjective();
        }

        public bool Active()
        {
            return hovered || selected || nodeSelected;
        }
    }
}
