/*
 * Controls one node on the heist map. It copies the node's saved state from the heist progress
 * into its view and lock lines, decides whether a click moves there, and sets gamepad navigation
 * for its Selectable. Pointer hover on the view selects the node through the root control, while
 * UI selection events are forwarded to the onSelect and onDeselect callbacks. UpdateState has to
 * run before the view is drawn, because state and dataNode start unset and UpdateNavigation reads
 * dataNode.
 */
using System;
using Agents.HeistMap.Connections;
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Logic.Graph;
using Logic.Graph.Nodes.Map;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.HeistMap.Nodes
{
    public class NodeItemControl : ChildControl<HeistMapControl, Model, Model, NodeItemView>, ISelectHandler, IDeselectHandler
    {
        public bool visible = false;
        public bool activable = false;

        public bool lastPosition = false;

        public string overrideNodeName;
        
        public HeistNodeState state;
        
        public HeistNodeConnectionControl[] connectionsIn;
        public HeistNodeConnectionControl[] connectionsOut;

        public Transform[] waypointsIn;
        public Transform[] waypointsOut;
        
        public GameObject[] lockLineObjects;

        public Selectable selectableComponent;

        public Node dataNode = null;

        public Action onSelect;
        public Action onDeselect;

        /// <summary>
        /// The view's enter callback selects this node even when it is not activable, unlike
        /// OnHoverEnter. The exit callback clears the selection only if this node still holds it.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            
            View.onPointerEnter += () => { RootControl.SetSelected(gameObject); };
            View.onPointerExit += () =>
            {
                if(MainControl.CurrentSelectedGameObject() == gameObject)
                    RootControl.SetSelected(null);
            };
        }

        public virtual void UpdateState(Node dataNode)
        {
            // dataNode is stored first, so it is set even when the progress has no state for this
            // id. In that case the method returns early, and state, visibility and the view keep
            // their old values.
            this.dataNode = dataNode;
            
            Debug.Log("Update data node " + dataNode.id + " - " + dataNode.name);
            
            var map = MainControl.HeistProgress();

            if (!map.states.ContainsKey(dataNode.id))
            {
                Debug.Log("Unable to update state - node not found");
                return;
            }

            state = map.states[dataNode.id];
            
            visible = state.visible;
            
            View.UpdateState(state);

            // Lock lines show only for visible nodes that are not depleted.
            foreach (var item in lockLineObjects)
            {
                item.SetActive(visible && state.value != HeistNodeState.State.Depleted);
            }
        }
        
        public void UpdateObjective(HeistObjective objective)
        {
            View.UpdateObjective(objective, state);
        }

        public void OnClick()
        {
            // Nodes that are not activable ignore clicks; otherwise the root control is asked to
            // move to this node.
            if (!activable)
            {
                return;
            }
            
            RootControl.MoveToNode(this);
        }

        public string NodeName()
        {
            // An empty override falls back to the GameObject name; overrideNodeName must not be
            // null, because its Length is read.
            return overrideNodeName.Length > 0 ? overrideNodeName : name;
        }

        public void SetActivable(bool value)
        {
            activable = value;
            // The view is redrawn at once because it chooses the selectable sprite from activable.
            View.UpdateState(state);
        }

        public void LastPosition()
        {
            lastPosition = true;
        }

        public void OnHoverEnter()
        {
            // Unlike the view's pointer-enter callback, this path selects the node only when it is
            // activable.
            if (!activable)
            {
                return;
            }
            RootControl.SetSelected(gameObject);
        }

        public void OnHoverExit()
        {
            // This reads the EventSystem directly, while the Awake callback asks MainControl; both
            // clear the selection only if this node holds it.
            if (EventSystem.current.currentSelectedGameObject == gameObject)
                RootControl.SetSelected(null);
        }

        public void UpdateNavigation(HeistMapControl.MapMode mode, bool isCurrent)
        {
            // Navigation is switched off for any node that is not current or not visible, and also
            // for lock, break and unlock nodes. Otherwise, mouse mode turns it off, normal gamepad
            // mode enables it only for activable nodes, and inspect mode enables it for every
            // remaining node.
            if (!isCurrent || !visible)
            {
                selectableComponent.navigation = new Navigation
                {
                    mode = Navigation.Mode.None,
                };   
                return;
            }

            // dataNode is matched by its runtime type; a null dataNode matches none of these cases
            // and falls through to the mode switch.
            switch (dataNode)
            {
                case HeistLock _:
                case HeistBreak _:
                case HeistUnlock _:
                    selectableComponent.navigation = new Navigation
                    {
                        mode = Navigation.Mode.None,
                    };
                    return;
            }
            
            switch (mode)
            {
                case HeistMapControl.MapMode.Mouse:
                    selectableComponent.navigation = new Navigation
                    {
                        mode = Navigation.Mode.None,
                    };
                    break;
                case HeistMapControl.MapMode.GamepadNormal:
                    selectableComponent.navigation = new Navigation
                    {
                        mode = activable ? Navigation.Mode.Explicit : Navigation.Mode.None,
                    };
                    break;
                case HeistMapControl.MapMode.GamepadInspect:
                    selectableComponent.navigation = new Navigation
                    {
                        mode = Navigation.Mode.Explicit,
                    };
                    break;
                default:
                    // Any MapMode value other than the three handled above throws.
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            onSelect?.Invoke();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            onDeselect?.Invoke();
        }
    }
}
