/*
 * Serializable placement record that pairs a scene object with a position and a scale.
 */
using System;
using UnityEngine;

namespace Agents.HeistEvents.Combat.Players.Avatars
{
    [Serializable]
    public struct InitPosition
    {
        public GameObject point;
        public Vector3 scenePosition;
        public Vector3 scale;
    }
}
