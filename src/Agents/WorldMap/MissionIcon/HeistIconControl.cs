/*
 * A selectable, clickable heist marker on the world map. Pointer enter and exit change the
 * selection through RootControl only while no gamepad is active, so the mouse cannot move gamepad
 * focus. Selection invokes onSelect (the map screen uses it to auto-scroll) and then plays the
 * hover sound. A click is routed through submit, which only plays the click sound. EnterHeist
 * opens the mission modal for heistId.
 */
using System;
using Agents.Main;
using Agents.WorldMap.MissionModal;
using FMODUnity;
using CALRIVAN.Generics;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.WorldMap.MissionIcon
{
    public class HeistIconControl : ChildControl<WorldMapControl, CALRIVAN.Generics.Model, CALRIVAN.Generics.Model, CALRIVAN.Generics.View>, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISubmitHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// The map screen uses the icon with the highest index as the default gamepad selection.
        /// </summary>
        public int index;
        public string heistId;
        public MissionModalControl missionModal;
        
        [CanBeNull] public StudioEventEmitter clickEmitter;
        [CanBeNull] public StudioEventEmitter hoverEmitter;

        public Action onSelect;
        public Action onDeselect;

        /// <summary>
        /// The map screen clones this once for each active icon, as an off-screen direction arrow.
        /// </summary>
        public GameObject navigationArrowPrefab;
        

        public void EnterHeist()
        {
            // heistId is set before ActivateDialog, so the dialog already holds the id when it
            // activates.
            var modal = MainControl.SetHelperScreen<MissionModalControl>(missionModal);
            modal.heistId = heistId;
            modal.ActivateDialog();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!MainControl.IsGamepadOn())
            {
                RootControl.SetSelected(gameObject);
            }
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            if (!MainControl.IsGamepadOn())
            {
                // Leaving clears the whole selection, not just this icon's.
                RootControl.SetSelected(null);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnSubmit(eventData);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (clickEmitter != null)
            {
                clickEmitter.Play();
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            onSelect?.Invoke();
            
            if (hoverEmitter != null)
            {
                hoverEmitter.Play();
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            onDeselect?.Invoke();
        }
    }
}
