/*
 * Team stats panel. Clicking it toggles its team as the active one and scrolls the map to that
 * team's pointer, and it can open the deck builder or character screen for a character. The
 * interactable property also enables or disables both buttons, skipping any button that is not
 * assigned.
 */
using Agents.DeckBuilder;
using AlvoNia.Agents.CharacterScreen;
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Logic.Heist;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.HeistMap.Team
{
    public class TeamStatsControl: ChildControl<HeistMapControl, Model, Model, View>, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public TMP_Text hpStateTMP;
        public HeistTeam team;
        public Button deckBuilderBtn;
        public Button characterScreenBtn;

        public DeckBuilderControl deckBuilder;
        public CharacterScreenControl characterScreen;

        private bool _interactable;

        /// <summary>
        /// Set this through the property so that the buttons follow it; the click and hover
        /// handlers check the same value.
        /// </summary>
        public bool interactable {
            get => _interactable;
            set {
                if(deckBuilderBtn != null)
                    deckBuilderBtn.interactable = value;
                
                if(characterScreenBtn != null)
                    characterScreenBtn.interactable = value;
                
                _interactable = value;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }

            HeistTeamState state = MainControl.HeistProgress().GetActiveTeam();
            // With no active team, or with another team active, this team becomes active; clicking
            // the team that is already active sets it to None.
            bool newActiveTeam = state == null || state.teamType != team;

            RootControl.SetActiveTeam(newActiveTeam ? team : HeistTeam.None);

            // Find returns null when no pointer belongs to this team, and reading transform then
            // throws, so each team shown needs a pointer.
            TeamPointerControl teamPointerControl = RootControl.teamPointerControls.Find(pointer => pointer.teamState.teamType == team);
            RootControl.ScrollRectFocusOnTransform(teamPointerControl.transform as RectTransform, false);
        }

        private static readonly int Active = Animator.StringToHash("active");
        private static readonly int Hovered = Animator.StringToHash("hovered");

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!interactable)
            {
                return;
            }

            GetComponent<Animator>().SetBool(Hovered, true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
           // Exit clears hover even when the panel is not interactable, matching the behaviour of
           // the team pointer.
           GetComponent<Animator>().SetBool(Hovered, false);
        }
        
        public void SetActive(bool active)
        {
            GetComponent<Animator>().SetBool(Active, active);
        }

        public void OpenDeckBuilder(string characterId)
        {
            
            // Both open methods pass the panel's assigned screen reference and set initCharacterId
            // in the callback, so the opened screen knows which character to show.
            MainControl.SetHelperScreen<DeckBuilderControl>(deckBuilder, deckBuilderControl =>
            {
                deckBuilderControl.initCharacterId = characterId;
            });
        }

        public void OpenCharacterScreen(string characterId)
        {
            MainControl.SetHelperScreen<CharacterScreenControl>(characterScreen, screen =>
            {
                screen.initCharacterId = characterId;
            });
        }
    }
}
