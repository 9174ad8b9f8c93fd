/*
 * Drives one node of the hacking graph: its strength and state, its effects, its links and its
 * input handling. InitNode seeds the stats from initStrength and initState, subscribes the
 * caller's listeners and refreshes the links. Damage flows through TakeDamage into Capture or
 * Blow, and both end in UpdateState, which notifies active effects and refreshes connections,
 * objective items and the view. Preview mode works on a Stats clone made by SetPreview(true), and
 * loot, stat tracking, UnityEvents and effect state notifications are skipped while it is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.HeistEvents.Hacking.Nodes.Effects;
using Agents.HeistEvents.Hacking.ObjectivesList;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Agents.HeistEvents.Hacking.Nodes
{
    public class HackingNodeControl :
        ChildControl<HackingControl, HackingState, Model, HackingNodeView>,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerClickHandler,
        ISelectHandler,
        IDeselectHandler,
        ISubmitHandler
    {
        public delegate void NodeClickEvent(HackingNodeControl node);

        public delegate void NodePointerHoverEvent(HackingNodeControl node, bool selected);

        public delegate void NodeSelectionEvent(HackingNodeControl node, bool selected);

        [Serializable]
        public class NodeStateEvent : UnityEvent
        {
        }

        /// <summary>
        /// These are the committed stats; _previewStats is the scratch copy that CurrentStats hands
        /// out while preview is on.
        /// </summary>
        private Stats _currentStats = new Stats();
        public List<HackingNodeConnection> connections = new List<HackingNodeConnection>();
        public bool selected;
        public bool selectable;
        public bool interactable;

        private bool _tooltipVisible;

        //////////////////////////////////////////////////////////////

        public bool guardian;
        public bool preview;
        public bool cursorHover;

        public int initStrength;
        public HackingNodeState initState;

        [SerializeField] private NodeStateEvent _nodeCaptured = new NodeStateEvent();
        [SerializeField] private NodeStateEvent _nodeDestroyed = new NodeStateEvent();
        [SerializeField] private UnityEvent _nodeHovered = new UnityEvent();
        [SerializeField] private UnityEvent _nodeClicked = new UnityEvent();
        [SerializeField] private UnityEvent _nodeClickedInactive = new UnityEvent();
        private Stats _previewStats;

        private event NodeClickEvent ClickCallback;
        private event NodeSelectionEvent SelectionCallback;
        private event NodePointerHoverEvent PointerHoverCallback;

        public Loot[] loot;
        public bool unknownLoot;

        public ObjectiveType objectiveType;
        public int objectiveOrder;

        public HackingObjectivesCollapsedListItemControl objectiveCollapsedItem;
        public HackingObjectivesExpandedListItemControl objectiveExpandedItem;

        public HackingNodeTooltip tooltip;
        public Selectable selectableComponent;

        public void InitNode(NodeClickEvent clickListener, NodeSelectionEvent selectionListener,
            NodePointerHoverEvent hoverListener)
        {
            // These writes go through CurrentStats, so if preview is already on they land in the
            // preview copy and not the committed stats.
            CurrentStats().strength = initStrength;
            CurrentStats().state = initState;
            CurrentStats().accessible = true;

            selected = false;

            View.SetObjective(objectiveType);
            UpdateView();

            ClickEventSubscribe(clickListener);
            SelectionEventSubscribe(selectionListener);
            PointerHoverEventSubscribe(hoverListener);

            // Connections are refreshed last so their sprites reflect this node's initial state.
            UpdateConnections();
        }

        /// <summary>
        /// Strength drops by SP; landing exactly on zero captures the node and going below zero
        /// blows it. Example: strength 5 with SP 5 gives 0 and Capture; SP 7 gives -2 and Blow,
        /// which resets strength to 0; SP 3 leaves 2 and only redraws. A negative SP raises
        /// strength.
        /// </summary>
        public void TakeDamage(int SP)
        {
            CurrentStats().strength -= SP;
            int newStrength = CurrentStats().strength;
            if (newStrength == 0)
            {
                Capture();
            }
            else if (newStrength < 0)
            {
                Blow();
            }

            UpdateView();
        }

        public virtual void AddEffect(HackingNodeEffect effect)
        {
            CurrentStats().AddEffect(effect);
            UpdateView();
        }

        public void RemoveEffect(HackingNodeEffect effect)
        {
            CurrentStats().RemoveEffect(effect);
            UpdateView();
        }

        public bool IsSelectable()
        {
            return selectable;
        }

        public void SetSelectable(bool selectable)
        {
            this.selectable = selectable;
            
            View.SetSelectable(selectable);
            UpdateView();
        }

        public void SetSelected(bool state)
        {
            selected = state;
            View.SetSelected(state);
            UpdateView();
        }

        private void MakeInteractive()
        {
            UpdateState(HackingNodeState.Interactive);
        }

        public virtual void Capture()
        {
            // Strength is zeroed here so that captures reached by other paths, such as the
            // guardian subclasses routing Blow to Capture, also end at 0.
            CurrentStats().strength = 0;
            UpdateState(HackingNodeState.Captured);

            if (!preview)
            {
                // Loot goes both to the current action result and to the progress scope, and each
                // item is processed against global progress.
                HackingControl.ActionResult actionResult = RootControl.GetCurrentActionResult();

                if (loot is {Length: > 0})
                {
                    actionResult.AddLootItems(loot);

                    foreach (var lootEntry in loot)
                    {
                        var lootItem = lootEntry.LootItem();
                        MainControl.CurrentProgressScope().AddLootItem(lootItem);
                        lootItem.Process(MainControl, MainControl.GlobalProgress());
                    }
                }


                if (objectiveType != ObjectiveType.Undetermined)
                {
                    TrackStat("hacking_captured_objective_nodes_count", true, 1, true);
                }
            }


            // Capturing opens up the neighbours: hidden or noninteractive ones become interactive,
            // and the rest keep their state. Each neighbour reads its own CurrentStats, so its own
            // preview flag decides which stats change. An enum value outside the listed cases
            // throws.
            foreach (HackingNodeControl node in ConnectedNodes())
            {
                switch (node.CurrentStats().state)
                {
                    case HackingNodeState.Noninteractive:
                    case HackingNodeState.Invisible:
                        node.MakeInteractive();
                        break;
                    case HackingNodeState.Interactive:
                    case HackingNodeState.Captured:
                    case HackingNodeState.Destroyed:
                    case HackingNodeState.Inaccessible:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // The captured event fires last, after the neighbours have been updated.
            if (!preview)
            {
                _nodeCaptured.Invoke();
            }
        }

        public virtual void Blow()
        {
            CurrentStats().strength = 0;

            // effects disabled by destruction
            CurrentStats().ClearEffects();

            UpdateState(HackingNodeState.Destroyed);

            // Every link of a blown node is marked inactive, and a connection draws that as the
            // destroyed sprite.
            foreach (HackingNodeConnection connection in connections)
            {
                connection.SetActive(false);
            }

            if (!preview)
            {
                _nodeDestroyed.Invoke();
            }
        }

        public void UpdateState(HackingNodeState newState)
        {
            // The state is stored first so that effects, connection sprites, objective items and
            // the view all read the new value.
            CurrentStats().state = newState;

            if (!preview)
            {
                // make sure effects won't be removed while updating
                foreach (HackingNodeEffect effect in CurrentStats().appliedEffects.ToList())
                {
                    // update only active effects
                    if (effect.active)
                    {
                        effect.OnNodeStateUpdate();
                    }
                }
            }

            UpdateConnections();
            UpdateObjective();
            UpdateView();
        }

        /// <summary>
        /// Reveal only moves the node to Noninteractive; a later Capture on a neighbour is what
        /// makes it interactive.
        /// </summary>
        public void Reveal()
        {
            UpdateState(HackingNodeState.Noninteractive);
        }

        public void ToggleTooltip(bool state)
        {
            tooltip.OnHover(state);
        }

        private void UpdateObjective()
        {
            // SetObjective assigns both items together, so the expanded item stands in for both
            // here.
            if (objectiveExpandedItem is null)
            {
                return;
            }

            // This reads _currentStats directly, so a capture made in preview never ticks the
            // objective.
            if (_currentStats.state == HackingNodeState.Captured)
            {
                objectiveExpandedItem.SetCaptured();
                objectiveCollapsedItem.SetCaptured();
            }
        }

        /// <summary>
        /// This is a virtual per-turn hook; the subclasses shown call base first, so effects tick
        /// before their own changes. Unlike UpdateState, it runs effects even in preview.
        /// </summary>
        public virtual void OnTurnInit(int currentTurn, int round)
        {
            // It iterates a copy so that an effect may add or remove effects on this node while it
            // ticks.
            foreach (HackingNodeEffect effect in CurrentStats().appliedEffects.ToList())
            {
                // update only active effects
                if (effect.active)
                {
                    effect.OnTurnInit();
                }
            }

            UpdateView();
        }

        public List<HackingNodeControl> ConnectedNodes()
        {
            // Builds a fresh list on each call, in connection order; a link that doesn't touch
            // this node would throw from OtherNode.
            return connections.Select(connection => connection.OtherNode(this)).ToList();
        }

        public List<HackingNodeConnection> Connections()
        {
            return connections;
        }

        private void UpdateConnections()
        {
            foreach (HackingNodeConnection connection in connections)
            {
                connection.UpdateState();
            }
        }

        public void SetObjective(HackingObjectivesExpandedListItemControl expandedItem,
            HackingObjectivesCollapsedListItemControl collapsedItem)
        {
            objectiveCollapsedItem = collapsedItem;
            objectiveExpandedItem = expandedItem;

            // In development mode the data node part comes from the root's object name with
            // "(Clone)" removed. For example, root "Net(Clone)" and node "N1" give
            // "hackings.Net.objectives.N1.title". Otherwise the name comes from the active team's
            // data node.
            var activeDataNode = MainControl.HeistProgress().GetActiveTeam().activeDataNode;

            string dataNodeName = MainControl.development
                ? RootControl.name.Replace("(Clone)", "")
                : activeDataNode.name;

            string nodeName = name;

            // hackings -> data node -> objectives -> node -> title/description
            string titleKey = $"hackings.{dataNodeName}.objectives.{nodeName}.title";
            string descKey = $"hackings.{dataNodeName}.objectives.{nodeName}.description";

            objectiveExpandedItem.InitObjective(this, titleKey, descKey);
            objectiveCollapsedItem.InitObjective(this, titleKey, descKey);
        }

        public void ClickEventSubscribe(NodeClickEvent nodeClickCallback)
        {
            // Delegates are multicast: subscribing the same listener twice calls it twice, and
            // each unsubscribe removes one instance.
            ClickCallback += nodeClickCallback;
        }

        public void ClickEventUnsubscribe(NodeClickEvent nodeClickCallback)
        {
            ClickCallback -= nodeClickCallback;
        }

        public void SelectionEventSubscribe(NodeSelectionEvent nodeSelectionCallback)
        {
            SelectionCallback += nodeSelectionCallback;
        }

        public void SelectionEventUnsubscribe(NodeSelectionEvent nodeSelectionCallback)
        {
            SelectionCallback -= nodeSelectionCallback;
        }

        public void PointerHoverEventSubscribe(NodePointerHoverEvent hoverListener)
        {
            PointerHoverCallback += hoverListener;
        }

        public void PointerHoverEventUnsubscribe(NodePointerHoverEvent hoverListener)
        {
            PointerHoverCallback -= hoverListener;
        }

        public void AddConnection(HackingNodeConnection connection)
        {
            connections.Add(connection);
        }

        /// <summary>
        /// With preview on and forceCurrent false this returns _previewStats, which is null until
        /// SetPreview(true) runs; forceCurrent always reads the committed stats.
        /// </summary>
        public Stats CurrentStats(bool forceCurrent = false)
        {
            return (preview && forceCurrent == false) ? _previewStats : _currentStats;
        }

        public void UpdateView()
        {
            // The view gets the flag and both stat sets and chooses what to draw.
            View.UpdateState(preview, _currentStats, _previewStats);
        }

        public void SetPreview(bool state)
        {
            preview = state;
            // Enabling preview clones the committed stats; disabling it drops the clone, so
            // preview changes are never copied back.
            _previewStats = preview ? new Stats(_currentStats) : null;

            UpdateView();
        }

        public void CenterView()
        {
            RootControl.CenterToNode(this);
        }

        public void SetInteractable(bool state)
        {
            interactable = state;
            selectableComponent.interactable = state;
            // Non-interactable nodes get navigation mode None, so keyboard or gamepad navigation
            // skips them.
            selectableComponent.navigation = new Navigation
            {
                mode = state ? Navigation.Mode.Automatic : Navigation.Mode.None
            };

            // Hover shows only when the pointer is over the node and the node is interactable.
            View.SetHover(cursorHover && interactable);
        }

        //////////////////////////////////////////////////////////////
        //
        // UI EVENTS
        //
        //////////////////////////////////////////////////////////////

        public void OnPointerEnter(PointerEventData eventData)
        {
            cursorHover = true;
            View.SetHover(cursorHover && interactable);

            // Only an interactable node takes selection and reports hover-in, while OnPointerExit
            // reports hover-out either way.
            if (interactable)
            {
                RootControl.SetSelected(gameObject);
                PointerHoverCallback?.Invoke(this, true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            cursorHover = false;
            View.SetHover(false);

            // Selection is cleared only if this node's view still holds it, so a selection that
            // has moved elsewhere is kept.
            if (EventSystem.current.currentSelectedGameObject == View.gameObject)
            {
                RootControl.SetSelected(null);
            }

            PointerHoverCallback?.Invoke(this, false);
        }

        public void OnSelect(BaseEventData eventData)
        {
            selected = true;
            View.SetHover(true);

            _nodeHovered.Invoke();

            View.UpdateState(preview, _currentStats, _previewStats);
            SelectionCallback?.Invoke(this, selected);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            selected = false;
            View.SetHover(false);

            View.UpdateState(preview, _currentStats, _previewStats);
            SelectionCallback?.Invoke(this, selected);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Feedback and action are gated separately: the clicked event needs interactable and
            // selectable, while the click callback needs only interactable. Example: a node that
            // is interactable but not selectable fires the inactive event and still calls
            // ClickCallback; a non-interactable node fires the inactive event and stops.
            if (interactable && selectable)
            {
                _nodeClicked.Invoke();
            }
            else
            {
                _nodeClickedInactive.Invoke();
            }

            if (!interactable)
            {
                return;
            }

            ClickCallback?.Invoke(this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the left button submits; other buttons are ignored.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                OnSubmit(eventData);
            }
        }

        public void SetTooltipVisible(bool state)
        {
            _tooltipVisible = state;
            UpdateTooltipState();
        }

        //////////////////////////////////////////////////////////////
        private void UpdateTooltipState()
        {
            // The tooltip shows only when the node is interactable, selected and enabled through
            // SetTooltipVisible.
            bool stateValue = interactable && selected && _tooltipVisible;
            tooltip.OnHover(stateValue);
        }
    }
}
