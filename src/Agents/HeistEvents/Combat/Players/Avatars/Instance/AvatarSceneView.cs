/*
 * Scene avatar for a combat player. It drives the Spine skeleton, outline, stealth transparency
 * and draw order, and passes pointer hover and clicks to CombatPlayerView. It keeps a map of
 * slot-to-attachment overrides and reapplies it after every animation state event and every
 * skeleton update, so animations cannot undo those overrides. SetIdleAnimation picks the looping
 * idle from the stun effect and the equipped item.
 */
using System.Collections.Generic;
using CALRIVAN.Effects.Combat;
using CALRIVAN.Queue.CardItems.Combat.ClassSpecific.Gunslinger;
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;

namespace Agents.HeistEvents.Combat.Players.Avatars.Instance
{
    public class AvatarSceneView : CALRIVAN.Generics.View, IPointerEnterHandler, 
        IPointerExitHandler, IPointerClickHandler
    {
        public CombatPlayerControl playerControl;
        public CombatPlayerView view;
        public BoxCollider2D avatarCollider;
        public SkeletonAnimation skeleton;
        public string idleAnimationName;
        public string idleStunAnimationName;
        public Renderer outlineRenderer;
        /// <summary>
        /// Slot name to attachment name. An empty name passed to SetAttachment is stored as null.
        /// </summary>
        public Dictionary<string, string> attachments = new Dictionary<string, string>();
        
        public MeshRenderer[] _meshRenderers;
        public UnityEngine.Rendering.SortingGroup[] _sortingGroups;
        public Transform[] VFXGroupsOffsetable;
        public Transform VFXShieldOffset;

        protected void Awake()
        {
            // GetComponentsInChildren skips inactive children by default, so only renderers and
            // groups active at Awake are shifted later by SetSortingOrder.
            _meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
            _sortingGroups = gameObject.GetComponentsInChildren<UnityEngine.Rendering.SortingGroup>();
            
            // Every state callback and UpdateComplete reapply the overrides, so attachment keys
            // set by an animation are replaced again straight away.
            skeleton.AnimationState.Start += entry =>
            {
                SetAttachments();
            };
            skeleton.AnimationState.End += entry =>
            {
                SetAttachments();
            };
            skeleton.AnimationState.Event += (entry, @event) =>
            {
                SetAttachments();
            };
            skeleton.AnimationState.Complete += entry =>
            {
                SetAttachments();
            };
            skeleton.AnimationState.Interrupt += entry =>
            {
                SetAttachments();
            };
            skeleton.AnimationState.Dispose += entry =>
            {
                SetAttachments();
            };
            skeleton.UpdateComplete += entry =>
            {
                SetAttachments();
            };
        }

        void SetAttachments ()
        {
            foreach (KeyValuePair<string, string> entry in attachments)
            {
                skeleton.skeleton.SetAttachment(entry.Key, entry.Value);
            }
        }
            
        /// <summary>
        /// Starts from idleAnimationName. A stun effect switches to idleStunAnimationName when that
        /// name is non-empty, and a GunItem overrides both with "idle_gun", so a stunned avatar
        /// holding a gun still idles with the gun. The chosen idle loops on track 0.
        /// </summary>
        public void SetIdleAnimation()
        {
            string idleAnimation = idleAnimationName;

            if (playerControl.Model.CurrentEffect<StunDefinition>() != null)
            {
                if (idleStunAnimationName != null && idleStunAnimationName.Length > 0)
                {
                    idleAnimation = idleStunAnimationName;
                }
            }

            if (playerControl.Model.Equipment != null && playerControl.Model.Equipment is GunItem)
            {
                idleAnimation = "idle_gun";
            }

            skeleton.AnimationState.SetAnimation(0, idleAnimation,true);
            SetAttachments();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            view.OnHoverEnter();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            view.OnHoverExit();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A left click submits to the player view, a right click only writes a log entry, and
            // any other button does nothing.
            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                    view.OnSubmit(eventData);
                    break;
                case PointerEventData.InputButton.Right:
                    Debug.Log("right click");
                    break;
            }
        }

        public void ToggleOutline(bool newValue)
        {
            outlineRenderer.gameObject.SetActive(newValue);
        }

        public void ToggleStealth(bool newValue)
        {
            // Stealth sets skeleton alpha to 0.5; turning it off restores full opacity at 1.
            float newValueAsAlpha = newValue ? 0.5f : 1f;
            skeleton.skeleton.A = newValueAsAlpha;
        }

        public void SetSortingOrder(int order)
        {
            lock (gameObject)
            {
                // The skeleton's own renderer is the reference point. Every cached renderer and
                // group moves by the same amount, so their relative layering is kept: with the
                // skeleton at 3, a child at 5 and a target of 10, the shift is 7 and the child
                // ends at 12.
                int currentOrder = skeleton.GetComponent<MeshRenderer>().sortingOrder;
                int diff = order - currentOrder;
                foreach (MeshRenderer meshRenderer in _meshRenderers)
                {
                    meshRenderer.sortingOrder += diff;
                }
                foreach (UnityEngine.Rendering.SortingGroup sortingGroup in _sortingGroups)
                {
                    sortingGroup.sortingOrder += diff;
                }
            }
        }
        
        public void SetAttachment(string slotName, string attachmentName)
        {
            // Storing the value lets the Awake callbacks reapply it after later animations. An
            // empty string is kept as null.
            attachments[slotName] = attachmentName == "" ? null : attachmentName;
            skeleton.skeleton.SetAttachment(slotName, attachments[slotName]);
        }
    }
}
