/*
 * Lays out the combat avatars and wires their controller navigation. AddAvatar registers a player
 * and reparents its scene view and HUD, and PositionAvatars then places every human and enemy on a
 * slot chosen by party size. SetAvatarScene moves the scene avatar, and SetAvatarHUD sizes the HUD
 * from the avatar's collider and the camera-to-canvas ratio. UpdateInteraction sets each player's
 * selectability and then rebuilds the left/right ring that UpdateNavigation builds over
 * interactable players. Update reruns PositionAvatars whenever this object's rect size or local
 * position changes.
 */
using Agents.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Agents.HeistEvents.Combat.Players.Avatars.Instance;
using UnityEngine.UI;
using VisualMockup;

namespace Agents.HeistEvents.Combat.Players.Avatars
{
    public class AvatarsControl : CALRIVAN.Generics.ChildControl<CombatControl, CombatState, CALRIVAN.Generics.Model, CALRIVAN.Generics.View>
    {
        /// <summary>
        /// Players in the order AddAvatar received them; this order sets the navigation ring, while
        /// PositionAvatars reads the root model's character lists instead.
        /// </summary>
        List<CombatPlayerControl> _playerControls = new List<CombatPlayerControl>();
        /// <summary>
        /// Slots are indexed by party size: one character uses slot 0, two use slots 1 and 2, three
        /// use slots 3 to 5, so each array needs six entries to place a party of three.
        /// </summary>
        [SerializeField] public InitPosition[] playerInitPositions;
        [SerializeField] public InitPosition[] enemyInitPositions;

        /// <summary>
        /// Rect size and local position seen by the last Update; a change in either reruns
        /// PositionAvatars.
        /// </summary>
        Vector2 _lastDeltaSize;
        Vector3 _lastLocalPosition;

        public Transform sceneAvatarsParent;

        public void AddAvatar(CombatPlayerControl combatPlayer)
        {
            _playerControls.Add(combatPlayer);

            AvatarSceneView sceneView = combatPlayer.ObtainView().viewScene;
            
            // The scene view goes under the shared avatars parent and is reset to the world
            // origin; its real spot is set later by PositionAvatars.
            sceneView.transform.SetParent(sceneAvatarsParent, true);
            sceneView.transform.position = Vector3.zero;

            // With the HUD parented under the scene view it follows the avatar;
            // AvatarHUDView.Update then cancels out this parent's scale.
            combatPlayer.ObtainView().viewHUD.transform.SetParent(sceneView.transform, true);
        }

        public void PositionAvatars()
        {
            Camera camera = Camera.main;
            RectTransform rectCanvas = RootControl.transform.Find("UI").GetComponent<Canvas>().transform as RectTransform;
            Camera cameraUI = Camera.main;
            // Visible world area of the orthographic camera: orthographicSize 5 at aspect 16:9
            // gives about 17.78 by 10 units, used by SetAvatarHUD to turn world units into canvas
            // units.
            Vector2 orthoSize = new Vector2(camera.orthographicSize * 2f * camera.aspect, camera.orthographicSize * 2);

            int humansCount = RootModel.humanCharacters.Count;
            int enemiesCount = RootModel.enemyCharacters.Count;
            for (int i = 0; i < RootModel.humanCharacters.Count; i++)
            {
                InitPosition initPosition;
                // With two humans, i = 0 and 1 take slots 1 and 2; four or more humans throw, and
                // an empty list never enters the loop.
                switch (humansCount)
                {
                    case 1: initPosition = playerInitPositions[0]; break;
                    case 2: initPosition = playerInitPositions[1 + i]; break;
                    case 3: initPosition = playerInitPositions[3 + i]; break;
                    default: throw new System.Exception("Invalid human count");
                }
                InitPosition newInitPosition = initPosition;
                // Records where the slot point is now and its local scale on the init position
                // that the view keeps.
                newInitPosition.scenePosition = newInitPosition.point.transform.position;
                newInitPosition.scale = newInitPosition.point.transform.localScale;
                CombatPlayerView playerView = RootModel.humanCharacters[i].ObtainView();
                playerView.initPosition = newInitPosition;
                // Earlier humans get the higher sorting order: three humans get 30, 20 and 10.
                playerView.initRenderOrder = (RootModel.humanCharacters.Count - i) * 10;
                SetAvatarScene(playerView, camera, cameraUI);
                SetAvatarHUD(playerView, rectCanvas, orthoSize);
            }
            for (int i = 0; i < RootModel.enemyCharacters.Count; i++)
            {
                InitPosition initPosition;
                switch (enemiesCount)
                {
                    case 1: initPosition = enemyInitPositions[0]; break;
                    case 2: initPosition = enemyInitPositions[1 + i]; break;
                    case 3: initPosition = enemyInitPositions[3 + i]; break;
                    default: throw new System.Exception("Invalid enemies count " + enemiesCount);
                }
                InitPosition newInitPosition = initPosition;
                newInitPosition.scenePosition = newInitPosition.point.transform.position;
                newInitPosition.scale = newInitPosition.point.transform.localScale;
                Debug.Log($"initPosition {initPosition.point.transform.position}");

                CombatPlayerView playerView = RootModel.enemyCharacters[i].ObtainView();
                playerView.initPosition = newInitPosition;
                // Enemies count the other way, 0, 10, 20, so later enemies get the higher order.
                playerView.initRenderOrder = i * 10;

                SetAvatarScene(playerView, camera, cameraUI);
                SetAvatarHUD(playerView, rectCanvas, orthoSize);
            }
        }

        /// <summary>
        /// Puts the scene avatar on its slot point with the point's local scale, applies the
        /// sorting order stored by PositionAvatars and restarts the idle animation.
        /// </summary>
        void SetAvatarScene(CombatPlayerView playerView, Camera mainCamera, Camera uiCamera)
        {
            Vector3 endPosition = playerView.initPosition.point.transform.position;
                   
            playerView.viewScene.transform.position = endPosition;
            playerView.viewScene.transform.localScale = playerView.initPosition.point.transform.localScale;
            playerView.viewScene.SetSortingOrder(playerView.initRenderOrder);
            playerView.viewScene.SetIdleAnimation();
        }

        /// <summary>
        /// Sizes the HUD and its targetting area to match the avatar's collider on screen, so it
        /// must run after SetAvatarScene has set the avatar's scale.
        /// </summary>
        void SetAvatarHUD(CombatPlayerView playerView, RectTransform canvasRect, Vector2 ortoSize)
        {
            Vector3 position = playerView.initPosition.point.transform.position;

            RectTransform rt = playerView.viewHUD.GetComponent<RectTransform>();

            Vector3 realAvatarScale = playerView.viewScene.avatarCollider.transform.lossyScale;
            // Canvas units per collider unit: canvas 1920 wide, visible width 17.78 and lossy
            // scale 1 give about 108, and the same per axis for height.
            float width = realAvatarScale.x * canvasRect.sizeDelta.x / ortoSize.x;
            float height = realAvatarScale.y * canvasRect.sizeDelta.y / ortoSize.y;

            rt.position = position;
            Vector2 avatarSize = playerView.viewScene.avatarCollider.size;
            Vector2 avatarOffset = playerView.viewScene.avatarCollider.offset;

            // Height from the collider's local origin to its top edge: size.y 2 and offset.y 1
            // give 2, so the HUD rect spans from the slot point up to the top of the avatar.
            float baseY = avatarSize.y / 2 + avatarOffset.y;

            rt.sizeDelta = new Vector2(avatarSize.x * width, baseY * height); // HUD view

            RectTransform targettingRT = playerView.viewHUD.targetting.GetComponent<RectTransform>();
            // The targetting rect covers the whole collider and is shifted by the scaled offset:
            // with the numbers above, 108 by 216 at local (0, 108).
            targettingRT.sizeDelta = new Vector2(avatarSize.x * width, avatarSize.y * height);
            targettingRT.localPosition = new Vector3(avatarOffset.x * width, avatarOffset.y * height, 0); // Targetting view
        }

        
        /// <summary>
        /// Links interactable players into a left/right ring in list order, and clears all four
        /// neighbours of the others.
        /// </summary>
        public void UpdateNavigation()
        {
            List<CombatPlayerControl> pcActiveList = new List<CombatPlayerControl>();
            foreach (CombatPlayerControl player in _playerControls)
            {
                if (player.Model.Interactable)
                {
                    pcActiveList.Add(player);
                }
                else
                {
                    player.ObtainView().UpdateNavigation(null, null, null, null);
                }
            }

            for(int i = 0; i < pcActiveList.Count; i++)
            {
                Selectable leftSelectable = null;
                Selectable rightSelectable = null;

                // The ends wrap round: for A, B, C, A's left is C and C's right is A; a single
                // active player has itself on both sides.
                leftSelectable = i > 0 ? pcActiveList[i - 1].ObtainView().selectable :  pcActiveList.Last().ObtainView().selectable;
                rightSelectable = i < pcActiveList.Count - 1 ? pcActiveList[i + 1].ObtainView().selectable :  pcActiveList.First().ObtainView().selectable;
                pcActiveList[i].ObtainView().UpdateNavigation(leftSelectable, rightSelectable, null, null);
                
            }
        }

        public void UpdateInteraction(bool interactable)
        {
            foreach (var pc in _playerControls)
            {
                pc.SetSelectable(interactable, RootModel.CurrentSideIsPlayer());
            }

            // Navigation is rebuilt after the selectability calls, so the ring is built from the
            // state those calls leave.
            UpdateNavigation();
        }

        /// <summary>
        /// On the first frame the stored size is zero, so a non-zero rect size places the avatars
        /// straight away.
        /// </summary>
        public void Update()
        {
            Vector2 newSize = (transform as RectTransform).sizeDelta;
            Vector3 newLocalPosition = transform.localPosition;

            if (newSize != _lastDeltaSize || newLocalPosition != _lastLocalPosition)
            {
                _lastDeltaSize = newSize;
                _lastLocalPosition = newLocalPosition;
                PositionAvatars();
            }
        }
    }
}
