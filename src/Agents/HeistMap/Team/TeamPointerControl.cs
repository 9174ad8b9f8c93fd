/*
 * Team marker on the map that can be clicked to toggle its team as the active one. Clicks and
 * hover do nothing unless interactable is true; hovering sets the animator's hovered flag and
 * plays a sound, and SetActive sets the active flag. SetTeamState has to run before any click,
 * because the click handler reads teamState.
 */
using FMODUnity;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using JetBrains.Annotations;
using Logic.Heist;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.HeistMap.Team
{
    public class TeamPointerControl : Control, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Image pointerImg;

        public HeistTeamState teamState;

        [CanBeNull]
        public StudioEventEmitter clickSource;
        [CanBeNull]
        public StudioEventEmitter hoverSource;

        public bool interactable = false;

        private static readonly int Active = Animator.StringToHash("active");
        private static readonly int Hovered = Animator.StringToHash("hovered");

        public void SetTeamState(HeistTeamState teamState)
        {
            this.teamState = teamState;
            pointerImg.sprite = teamState.teamDefinition.pointerSprite;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }

            var heistMapControl = MainControl.GetActiveScreen<HeistMapControl>();
            // Clicking the team that is already active sets the active team to None; clicking any
            // other team makes that team active.
            heistMapControl.SetActiveTeam(teamState.isActive ? HeistTeam.None : teamState.teamType);

            if (clickSource != null)
            {
                clickSource.Play();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }
            
            GetComponent<Animator>().SetBool(Hovered, true);
            
            if (hoverSource != null)
            {
                hoverSource.Play();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Exit clears hover even when the pointer is not interactable, so a pointer hovered
            // before interactable turned off does not stay highlighted.
            GetComponent<Animator>().SetBool(Hovered, false);
        }

        public void SetActive(bool active)
        {
            GetComponent<Animator>().SetBool(Active, active);
        }
    }
}
