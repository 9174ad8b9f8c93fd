/*
 * Serializable pair of floats that converts implicitly to and from Unity's Vector2, copying x and
 * y both ways.
 */
using System;
using UnityEngine;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public struct Position2
    {
        public float x;
        public float y;

        public static implicit operator Vector2(Position2 position) => new Vector2(position.x, position.y);

        public static implicit operator Position2(Vector2 vector) => new Position2 { x = vector.x, y = vector.y };
    }
}
