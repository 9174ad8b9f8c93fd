/*
 * Draws a connection line between heist map nodes, choosing its sprite from the visibility and
 * states of the nodes at each end. Nodes are registered through AddStartNode and AddEndNode.
 * UpdateConnection first shows the line only if both ends have a visible node. It then scans the
 * visible nodes and picks a sprite by priority: interactive, then active, then completed, then
 * inactive. MarkActivable forces the interactive sprite on a visible line and otherwise recomputes
 * through UpdateConnection.
 */
using System.Collections.Generic;
using Agents.HeistMap.Nodes;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.HeistMap.Connections
{
    public class HeistNodeConnectionControl : ChildControl<HeistMapControl, Model, Model, View>
    {
        public Sprite inactive;
        public Sprite active;
        public Sprite interactive;
        public Sprite completed;
        public Image image;

        /// <summary>
        /// Either end can hold several nodes; one visible node in each list is enough to show the
        /// line.
        /// </summary>
        public List<NodeItemControl> _startNodes = new List<NodeItemControl>();
        public List<NodeItemControl> _endNodes = new List<NodeItemControl>();

        /// <summary>
        /// Assigned only by ResetVisibility, so MarkActivable sees the result of the most recent
        /// UpdateConnection.
        /// </summary>
        private bool visible = false;

        public void InitConnection()
        {
        }

        public void AddStartNode(NodeItemControl node)
        {
            _startNodes.Add(node);
        }

        public void AddEndNode(NodeItemControl node)
        {
            _endNodes.Add(node);
        }

        public void UpdateConnection()
        {
            // Runs first so that the image's active state and visible are current. A sprite is
            // still chosen below even when the line is hidden.
            ResetVisibility();

            var hasActiveStart = false;
            var hasActivePositionStart = false;
            var hasCompletedEnd = false;
            var hasActivableEnd = false;
            var hasActiveEnd = false;
            var hasInactiveEnd = false;

            foreach (var node in _startNodes)
            {
                if (!node.visible) continue;
                if (node.state.value == HeistNodeState.State.Active)
                {
                    hasActiveStart = true;
                }
                // A start node marked lastPosition counts toward an active line even if its state
                // is not Active.
                if (node.lastPosition)
                {
                    hasActivePositionStart = true;
                }
            }

            foreach (var node in _endNodes)
            {
                if (!node.visible) continue;
                if (node.activable)
                {
                    hasActivableEnd = true;
                }
                // States other than the three listed set no flag.
                switch (node.state.value)
                {
                    case HeistNodeState.State.Inactive:
                        hasInactiveEnd = true;
                        break;
                    case HeistNodeState.State.Active:
                        hasActiveEnd = true;
                        break;
                    case HeistNodeState.State.Depleted:
                        hasCompletedEnd = true;
                        break;
                }
            }

            // Priority example: with end nodes in Active and Depleted and a start node in Active,
            // the line gets the active sprite; if no start node is Active or lastPosition, it gets
            // the completed sprite instead.
            if (hasActivableEnd)
            {
                image.sprite = interactive;
                return;
            }

            if (hasActiveEnd && (hasActiveStart || hasActivePositionStart))
            {
                image.sprite = active;
                return;
            }

            if (hasCompletedEnd)
            {
                image.sprite = completed;
                return;
            }

            // If no flag is set, the previous sprite is left unchanged.
            if (hasInactiveEnd)
            {
                image.sprite = inactive;
            }
        }

        public void MarkActivable(bool selectable)
        {
            // When not selectable or hidden, UpdateConnection replaces an interactive sprite set
            // earlier unless an end node is still activable.
            if (selectable && visible)
            {
                image.gameObject.SetActive(true);
                image.sprite = interactive;
            }
            else
            {
                UpdateConnection();
            }
        }

        private void ResetVisibility()
        {
            // Exists returns false on an empty list, so a connection with no registered start or
            // end nodes stays hidden.
            var hasVisibleStart = _startNodes.Exists(node => node.visible);
            var hasVisibleEnd = _endNodes.Exists(node => node.visible);

            visible = hasVisibleEnd && hasVisibleStart;

            image.gameObject.SetActive(visible);
        }
    }
}
