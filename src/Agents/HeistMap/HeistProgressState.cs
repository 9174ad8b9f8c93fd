/*
 * Describes one heist objective as serializable data: its kind, target node name, heist id, sort
 * order and a finished flag that starts false.
 */
using System;
using Agents.DeckBuilder;
using Agents.HeistMap.Nodes;
using Agents.HeistMap.ObjectivesList;
using Agents.Main;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Logic.Heist;
using YamlDotNet.Serialization;
using UnityEngine;

namespace Agents.HeistMap
{
#nullable enable
    [Serializable]
    public class HeistObjective
    {
        public CALRIVAN.Serialization.HeistObjectiveKind kind;
        public string? nodeName;
        public string? heistId;
        public int order;
        public bool finished = false;

        /// <summary>
        /// Runtime-only UI links; NonSerialized keeps them out of saved data.
        /// </summary>
        [NonSerialized]
        public NodeItemControl? node;
        [NonSerialized]
        public ObjectivesListItemControl? listItem;
    }
#nullable disable
}
