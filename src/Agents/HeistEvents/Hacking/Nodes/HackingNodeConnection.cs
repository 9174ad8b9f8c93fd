/*
 * Links two hacking nodes and picks the sprite drawn between them. InitConnection registers the
 * link in both end nodes, and those nodes call UpdateState on it whenever their own state changes.
 * SetPreview(true) clones the flags into a scratch State, and SetActive and SetAccessible then
 * write to that copy. SetPreview(false) throws the copy away without merging it back.
 */
using System;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.HeistEvents.Hacking.Nodes
{
    public class HackingNodeConnection : Control
    {
        [Serializable]
        public class State
        {
            public bool visited;
            public bool accessibleNetwork;
            public bool connectionActive = true;

            public State()
            {
            }

            public State(State state)
            {
                visited = state.visited;
                connectionActive = state.connectionActive;
                accessibleNetwork = state.accessibleNetwork;
            }
        }

        public bool preview;
        public Image image;
        public HackingNodeIcon icon;

        public HackingNodeControl from;
        public HackingNodeControl to;
        public bool bothDirections;

        [SerializeField] private State _currentState = new State();
        [SerializeField] private State _previewState;

        /// <summary>
        /// Run this once per link; a second call adds the link twice to each node, which doubles
        /// that node's neighbours and sprite refreshes.
        /// </summary>
        public void InitConnection()
        {
            from.AddConnection(this);
            to.AddConnection(this);
        }

        /// <summary>
        /// Either end maps to the other; a node that is neither end throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public HackingNodeControl OtherNode(HackingNodeControl node)
        {
            if (node == from)
            {
                return to;
            }

            if (node == to)
            {
                return from;
            }

            throw new ArgumentOutOfRangeException("node", node, null);
        }

        /// <summary>
        /// While preview is on, this is null unless SetPreview(true) has run, so anything that
        /// writes through it needs that call first.
        /// </summary>
        public State CurrentState()
        {
            return preview ? _previewState : _currentState;
        }

        public void SetActive(bool active)
        {
            CurrentState().connectionActive = active;
        }
        
        public void SetAccessible(bool accessible)
        {
            CurrentState().accessibleNetwork = accessible;
        }

        /// <summary>
        /// Updates image on this connection according to nodes holding it.
        /// </summary>
        public void UpdateState()
        {
            HackingNodeControl from = this.from;
            HackingNodeControl to = this.to;

            // Node states are read with forceCurrent true and the flag checks use _currentState,
            // so the sprite follows committed data and not preview copies.
            HackingNodeState fromState = from.CurrentStats(true).state;
            HackingNodeState toState = to.CurrentStats(true).state;

            // The checks run in priority order: destroyed, inaccessible, both captured, both
            // invisible, captured beside interactive, else inactive. Example: Captured to
            // Invisible matches none of them and draws inactive.
            if (!_currentState.connectionActive)
            {
                image.sprite = icon.destroyed;
                return;
            }

            if (!_currentState.accessibleNetwork)
            {
                image.sprite = icon.inaccessible;
                return;
            }

            if (fromState == HackingNodeState.Captured && toState == HackingNodeState.Captured)
            {
                image.sprite = icon.captured;
                return;
            }

            if (fromState == HackingNodeState.Invisible && toState == HackingNodeState.Invisible)
            {
                image.sprite = icon.invisible;
                return;
            }

            bool onePassOtherDir = fromState == HackingNodeState.Interactive &&
                                   toState == HackingNodeState.Captured;

            // Direction doesn't matter here: a Captured end with an Interactive end matches either
            // way round.
            if ((fromState == HackingNodeState.Captured && toState == HackingNodeState.Interactive) ||
                onePassOtherDir)
            {
                image.sprite = icon.interactive;
                return;
            }

            image.sprite = icon.inactive;
        }

        public void SetPreview(bool state)
        {
            preview = state;
            _previewState = preview ? new State(_currentState) : null;
        }
    }
}
