/*
 * Connects a combatant's scene avatar, HUD and selectable. It passes hover and submit events to
 * its control, pushes stats into the HUD, and holds the slot and sorting order set by
 * AvatarsControl.PositionAvatars.
 */
using Agents.HeistEvents.Combat.Players.Avatars;
using Agents.HeistEvents.Combat.Players.Avatars.Instance;
using CALRIVAN.Generics;
using AlvoNia.Agents.Common.Cards;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VisualMockup;
using Selectable = UnityEngine.UI.Selectable;

namespace Agents.HeistEvents.Combat.Players
{
    public class CombatPlayerView : View<CombatPlayerControl>,
    ISubmitHandler
    {
        /// <summary>
        /// Set by AvatarsControl.PositionAvatars and read when placing the scene avatar and sizing
        /// the HUD.
        /// </summary>
        public InitPosition initPosition;
        public int initRenderOrder;

        public AvatarHUDView viewHUD;
        public AvatarSceneView viewScene;
        public AvatarSelectable selectable;

        public bool hovered;

        public void UpdateState(CombatPlayerStats stats)
        {
            // Stats are redrawn first, then UpdateView clears targetting and sets the active
            // marker.
            viewHUD.UpdateStats(stats); viewHUD.UpdateView(stats);
        }

        public void OnHoverEnter()
        {
            Debug.Log($"Hovered enter {Control.name}");
            hovered = true;
            Control.OnHoverEnter();
        }

        public void OnHoverExit()
        {
            Debug.Log($"Hovered exit {Control.name}");
            hovered = false;
            Control.OnHoverExit();
        }
        public void OnSubmit(BaseEventData eventData)
        {
            Control.OnSubmit(eventData);
        }

        /// <summary>
        /// Sets the selectable's neighbours; a null clears that direction, as AvatarsControl does
        /// for players that are not interactable.
        /// </summary>
        public void UpdateNavigation(Selectable left = null, Selectable right = null, Selectable up = null, Selectable down = null)
        {
            selectable.leftSelectable = left;
            selectable.rightSelectable = right;

            selectable.upSelectable = up;
            selectable.downSelectable = down;
        }

        static readonly int Shown = Animator.StringToHash("Shown");
        /// <summary>
        /// Deactivates both the HUD and the scene avatar.
        /// </summary>
        public void HideAvatar()
        {
            viewHUD.gameObject.SetActive(false);
            viewScene.gameObject.SetActive(false);
        }

    }
}
