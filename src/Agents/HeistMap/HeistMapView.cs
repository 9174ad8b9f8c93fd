/*
 * Draws and animates the team markers on the heist map. It can log every graph node with its in
 * and out points, reparents each team's stats and pointer objects under their containers, and
 * snaps each pointer to its current node. MoveTeamToNode is a coroutine that moves a pointer along
 * a path at constant speed. The path starts at the pointer's current spot, passes through every
 * waypoint that is in both the start node's outgoing list and the target node's incoming list, and
 * ends at the target node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agents.HeistMap.Nodes;
using Agents.HeistMap.Team;
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Logic.Graph;
using TMPro;
using UnityEngine;
using Node = Logic.Graph.Node;

namespace Agents.HeistMap
{
    public class HeistMapView : View<HeistMapControl>
    {
        public TextMeshProUGUI zoneTxt;
        public Transform teamStatsTransform;
        public Transform teamPointersTransform;
        public float movementSpeed;

        public void DebugInfo(HeistProgress heistProgress)
        {
            var output = "";
            foreach (var node in heistProgress.GetGraphData().Nodes)
            {
                output += "node name: " + node.id + "\n";
                output += "in points: \n";
                foreach (var point in node.InPoints)
                {
                    output += " - " + point.id + "\n";
                }
                output += "out points: \n";
                foreach (var point in node.OutPoints)
                {
                    output += " - " + point.id + "\n";
                } 
            }
            Debug.Log(output);
        }

        public void PositionTeamControls(List<NodeItemControl> nodes, List<TeamStatsControl> statsControls, List<TeamPointerControl> pointerControls, List<HeistTeamState> states)
        {
            foreach (var teamState in states)
            {
                // Find returns null when no stats control matches the team, and reading transform
                // then throws, so each state in the list needs a matching stats control and
                // pointer.
                statsControls.Find(control => control.team == teamState.teamType).transform.SetParent(teamStatsTransform, false);
                var pointer = pointerControls.Find(control => control.teamState == teamState);
                pointer.transform.SetParent(teamPointersTransform, false);
                // A pointer whose node has no UI item keeps whatever position it already had.
                var itemControl = Control.UiNodeForId(teamState.positionNodeId);
                if (itemControl != null)
                {
                    pointer.transform.position = itemControl.transform.position;
                }
            }
        }

        public IEnumerator MoveTeamToNode(NodeItemControl startNodeItemControl, NodeItemControl targetNodeItemControl, TeamPointerControl teamPointer)
        {
            RectTransform pointerTransform = teamPointer.GetComponent<RectTransform>();
            
            // Shared waypoints keep the order they have in the start node's waypointsOut array.
            var waypoints = startNodeItemControl.waypointsOut
                .Where(waypoint => targetNodeItemControl.waypointsIn.Contains(waypoint)).ToList();

            // The pointer itself becomes point 0, so the path begins wherever the pointer is now,
            // and the target node's transform is appended as the last point.
            waypoints.Insert(0, pointerTransform);
            waypoints.Insert(waypoints.Count, targetNodeItemControl.transform);

            float totalDistance = 0;
            // Each entry pairs the cumulative path length up to a point with that point's local
            // position; for example, points at (0,0), (3,4) and (3,10) give lengths 0, 5 and 11.
            var distances = new List<Tuple<float, Vector3>>();
            distances.Add(new(0f, pointerTransform.localPosition));
            
            for (int i = 1; i < waypoints.Count; i++)
            {
                // Each waypoint's world position is turned into an offset from the pointer and
                // added to its starting localPosition, so all points sit in the space that the
                // animation writes to.
                Vector3 position = pointerTransform.localPosition + pointerTransform.InverseTransformPoint(waypoints[i].position);
                totalDistance += (position - distances[i-1].Item2).magnitude;
                distances.Add(new Tuple<float, Vector3>(totalDistance, position));
            }

            // A speed of zero falls back to a one-second move; otherwise duration is length
            // divided by speed, so 11 units at 22 per second take 0.5 s, and a zero-length path
            // with nonzero speed never enters the loop.
            float MoveDuration = movementSpeed == 0 ? 1 : totalDistance / movementSpeed;

            float timer = 0f;

            // Segment cursor: the index of the current segment's end point, plus the length and
            // position where that segment starts. It only moves forward because the timer only
            // grows.
            var currentDistanceIndex = 1;
            var currentStartDistance = 0f;
            var currentStartPosition = distances[0].Item2;
            
            while (timer < MoveDuration)
            {
                float normalizedValue = timer / MoveDuration;

                var globalLerpedDistance = normalizedValue * totalDistance;

                // Skips every segment whose end length has already been passed, but it never goes
                // beyond the final segment.
                while (currentDistanceIndex < distances.Count-1 && globalLerpedDistance > distances[currentDistanceIndex].Item1)
                {
                    currentStartDistance = distances[currentDistanceIndex].Item1;
                    currentStartPosition = distances[currentDistanceIndex].Item2;
                    currentDistanceIndex++;
                }
                
                var currentEndDistance = distances[currentDistanceIndex].Item1;
                var currentPositionForDistanceOffset = distances[currentDistanceIndex].Item2 - currentStartPosition;
                
                // This is the fraction along the current segment; at length 8 on the segment from
                // 5 to 11, it is 0.5.
                var normalizedLerpedDistance = (globalLerpedDistance - currentStartDistance) / (currentEndDistance-currentStartDistance); 
                    
                var position = currentStartPosition + currentPositionForDistanceOffset * normalizedLerpedDistance;
                
                pointerTransform.localPosition = position;

                // The timer advances after the frame, so the first frame uses fraction 0. The loop
                // exits once the timer reaches MoveDuration, with no separate final placement.
                yield return null;

                timer += Time.deltaTime;
            }
        }
    }
}
