/*
 * Unity-serializable team entry holding a name and a pointer sprite.
 */
using System;
using UnityEngine;

namespace Logic.Heist
{
    [Serializable]
    public class TeamDefinition
    {
        public string name;
        public Sprite pointerSprite;
    }
}
