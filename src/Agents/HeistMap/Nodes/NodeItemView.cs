/*
 * Draws a map node and turns Unity pointer, submit and selection events into node actions.
 * UpdateState hides the icon and blocks its input when the node is not visible. Otherwise it picks
 * the selectable sprite for activable nodes, or the sprite that matches the node's state.
 * UpdateObjective shows a main or optional objective marker and points its tooltip at translated
 * text. Clicks go through OnSubmit, so mouse clicks and gamepad confirms share one path that plays
 * the click sound and calls the control's OnClick. Selecting plays the hover sound and opens the
 * tooltips, and deselecting closes them.
 */
using System;
using FMODUnity;
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VisualMockup;

namespace Agents.HeistMap.Nodes
{
    public class NodeItemView : View<NodeItemControl>, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler,
        ISubmitHandler, ISelectHandler, IDeselectHandler
    {
        public HeistNodeIcon currentIcon;

        public Image image;
        public CanvasGroup iconCanvasGroup;

        public TooltipControl tooltip;

        public CanvasGroup objective;
        public Image objectiveIcon;
        public Sprite mainObjectiveSprite;
        public Sprite optionalOjectiveSprite;
        public TooltipControl objectiveTooltip;

        public Action onPointerEnter;
        public Action onPointerExit;

        [CanBeNull]
        public StudioEventEmitter clickSource;
        [CanBeNull]
        public StudioEventEmitter hoverSource;

        public void UpdateState(HeistNodeState state)
        {
            if (!state.visible)
            {
                // Because of the early return, a hidden icon keeps its previous sprite; the sprite
                // is set only for visible nodes.
                iconCanvasGroup.alpha = 0;
                iconCanvasGroup.interactable = false;
                iconCanvasGroup.blocksRaycasts = false;
                return;
            }
            else
            {
                iconCanvasGroup.alpha = 1;
                iconCanvasGroup.interactable = true;
                iconCanvasGroup.blocksRaycasts = true;
            }

            // Activable takes priority over the state sprite, so even a depleted node shows the
            // selectable sprite while it is activable.
            if (Control.activable)
            {
                image.sprite = currentIcon.selectable;
                return;
            }
            
            switch (state.value)
            {
                case HeistNodeState.State.Inactive:
                    image.sprite = currentIcon.inactive;
                    break;
                case HeistNodeState.State.Active:
                    image.sprite = currentIcon.active;
                    break;
                case HeistNodeState.State.Depleted:
                    image.sprite = currentIcon.depleted;
                    break;
                default:
                    // Any State value outside the three listed throws.
                    throw new ArgumentOutOfRangeException("state", state, null);
            }
        }

        public void UpdateObjective(HeistObjective heistObjective, HeistNodeState state)
        {
            // Depleted nodes hide the objective marker and leave the tooltip ids unchanged.
            if (state.value == HeistNodeState.State.Depleted)
            {
                SetObjectiveIcon(HeistObjectiveKind.None);
                return;
            }
            SetObjectiveIcon(heistObjective.kind);
            // Ids follow the pattern heists.<heistId>.nodes.<nodeName>.objective_title and
            // objective_description. For example, heist h1 with node vault gives
            // heists.h1.nodes.vault.objective_title, the same id the objectives list builds.
            objectiveTooltip.titleTranslationId = "heists." + heistObjective.heistId + ".nodes." + heistObjective.nodeName + ".objective_title";
            objectiveTooltip.bodyTranslationId = "heists." + heistObjective.heistId + ".nodes." + heistObjective.nodeName + ".objective_description";
            objectiveTooltip.DoTranslate();
        }

        private void SetCanvasGroup(CanvasGroup cg, bool visibility)
        {
            // Alpha, interactable and raycast blocking are switched together, so a hidden group
            // also stops taking input.
            cg.alpha = visibility ? 1 : 0;
            cg.interactable = visibility;
            cg.blocksRaycasts = visibility;
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            OnSubmit(eventData);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            onPointerEnter?.Invoke();
        }
       
        public void OnPointerExit(PointerEventData eventData)
        {
            onPointerExit?.Invoke();
        }

        private void SetObjectiveIcon(HeistObjectiveKind kind)
        {
            // For None, the marker object is both deactivated and cleared through its canvas
            // group; for Main and Optional it is shown with the matching sprite.
            objective.gameObject.SetActive(kind != HeistObjectiveKind.None);
            switch (kind)
            {
                case HeistObjectiveKind.None:
                    SetCanvasGroup(objective, false);
                    break;
                case HeistObjectiveKind.Main:
                    SetCanvasGroup(objective, true);
                    objectiveIcon.sprite = mainObjectiveSprite;
                    break;
                case HeistObjectiveKind.Optional:
                    SetCanvasGroup(objective, true);
                    objectiveIcon.sprite = optionalOjectiveSprite;
                    break;
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // activable is checked before the sound, so a non-activable node neither plays the
            // click sound nor reaches OnClick.
            if (!Control.activable)
            {
                return;
            }
        
            if (Control.activable && clickSource != null)
            {
                clickSource.Play();
            }
            
            Control.OnClick();
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (hoverSource != null)
            {
                hoverSource.Play();
            }
        
            // Each tooltip is driven only while its component is active and enabled, so a hidden
            // marker's tooltip is skipped.
            if (tooltip.isActiveAndEnabled)
            {
                tooltip.OnHover(true);
            }
            
            if (objectiveTooltip.isActiveAndEnabled)
            {
                objectiveTooltip.OnHover(true);
            }
        }
        
        public void OnDeselect(BaseEventData eventData)
        {
            // Deselection closes the same tooltips that OnSelect opened, under the same active
            // check.
            if (tooltip.isActiveAndEnabled)
            {
                tooltip.OnHover(false);
            }
            
            if (objectiveTooltip.isActiveAndEnabled)
            {
                objectiveTooltip.OnHover(false);
            }
        }
    }
}
