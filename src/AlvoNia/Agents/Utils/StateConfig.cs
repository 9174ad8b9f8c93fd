/*
 * Serializable settings that pair a default flag with lists of enabling and disabling state names
 * and the scene objects they target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoNia.Agents.Utils
{
    [Serializable]
    public class StateConfig
    {
        public bool defaultState;
        public List<string> enabledStates = new List<string>();
        public List<string> disabledStates = new List<string>();
        public List<GameObject> targets = new List<GameObject>();
    }
}
