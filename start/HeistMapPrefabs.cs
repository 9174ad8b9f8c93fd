/*
 * Builds the two heist map screens in code from node tables and registers them as "HeistMap_1" and
 * "HeistMap_2". HeistMap places a node for each table entry and creates a line object for each
 * connection, linking it into the from node's outgoing array and the to node's incoming array. It
 * then adds waypoints through hub nodes, groups nodes into stages with music (and an unlock
 * timeline for stages beyond "Init"), and wires team stats, pointers, alertness, objectives and
 * assets panels. Part is the common builder: every piece gets its main component first, a local
 * position and a 100 by 100 size.
 */
using System.Collections.Generic;
using System.Linq;
using Agents.HeistMap;
using Agents.HeistMap.Alertness;
using Agents.HeistMap.Connections;
using Agents.HeistMap.Nodes;
using Agents.HeistMap.ObjectivesList;
using Agents.HeistMap.Team;
using Agents.Main;
using Agents.Misc;
using Agents.UI.Components;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Logic.Heist;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using static Start.MainScene;

namespace Start
{
    public static class HeistMapPrefabs
    {
        /// <summary>
        /// Maps each node name to its position and stage. Only choice and break_b belong to the
        /// Vault stage; everything else starts in Init, so Heist 1 yields two stages.
        /// </summary>
        private static readonly Dictionary<string, (float x, float y, string stage)> Heist1Nodes = new Dictionary<string, (float, float, string)>
        {
            { "init_a", (200, 800, "Init") }, { "start", (500, 800, "Init") }, { "combat", (800, 1000, "Init") },
            { "hacking", (800, 600, "Init") }, { "break_1", (1100, 1000, "Init") }, { "dialogue", (1400, 1000, "Init") },
            { "break_2", (1700, 800, "Init") }, { "exit", (2000, 800, "Init") }, { "exit_demo", (1400, 1300, "Init") },
            { "init_b", (200, 200, "Init") }, { "vault_lock", (500, 200, "Init") }, { "choice", (800, 200, "Vault") },
            { "break_b", (1100, 200, "Vault") }
        };

        /// <summary>
        /// Directed edges, from then to. There are two entry nodes, init_a and init_b, and both
        /// branches reach exit.
        /// </summary>
        private static readonly string[][] Heist1Connections =
        {
            new[] { "init_a", "start" }, new[] { "start", "combat" }, new[] { "start", "hacking" }, new[] { "combat", "break_1" },
            new[] { "break_1", "dialogue" }, new[] { "break_1", "exit" }, new[] { "break_1", "exit_demo" }, new[] { "dialogue", "break_2" },
            new[] { "hacking", "break_2" }, new[] { "break_2", "exit" }, new[] { "init_b", "vault_lock" }, new[] { "vault_lock", "choice" },
            new[] { "choice", "break_b" }, new[] { "break_b", "exit" }
        };

        /// <summary>
        /// A minimal three-node map in a single Init stage; none of the break or vault hubs exist
        /// here.
        /// </summary>
        private static readonly Dictionary<string, (float x, float y, string stage)> Heist2Nodes = new Dictionary<string, (float, float, string)>
        {
            { "init", (200, 800, "Init") }, { "start", (500, 800, "Init") }, { "exit", (800, 800, "Init") }
        };

        private static readonly string[][] Heist2Connections = { new[] { "init", "start" }, new[] { "start", "exit" } };

        public static void Build(MainControl main)
        {
            Register("HeistMap_1", HeistMap(Heist1Nodes, Heist1Connections).gameObject);
            Register("HeistMap_2", HeistMap(Heist2Nodes, Heist2Connections).gameObject);
        }

        private static T Part<T>(GameObject parent, string name, float x = 0, float y = 0, params System.Type[] components) where T : Component
        {
            // T is placed first in the component list, ahead of any extra types. Every part is
            // positioned at (x, y) with a 100 by 100 size, including labels and the loot asset.
            var child = Child(parent, name, components.Prepend(typeof(T)).ToArray());
            child.transform.localPosition = new Vector3(x, y, 0);
            ((RectTransform)child.transform).sizeDelta = new Vector2(100, 100);
            return child.GetComponent<T>();
        }

        private static TMP_Text Label(GameObject parent, string name) => Part<TextMeshProUGUI>(parent, name);

        private static HeistMapControl HeistMap(Dictionary<string, (float x, float y, string stage)> positions, string[][] connections)
        {
            var map = Screen<HeistMapControl>("HeistMap");
            map.gameObject.AddComponent<Model>();
            var view = map.gameObject.AddComponent<HeistMapView>();
            // The movement speed of 3000 and the 1920 by 1080 UI rect are the same for both maps;
            // the scroll area is sized 2400 by 1600.
            view.movementSpeed = 3000;
            var ui = map.UI.gameObject;
            ((RectTransform)ui.transform).sizeDelta = new Vector2(1920, 1080);
            map.scrollView = Scroll(ui, "ScrollView", 2400, 1600);
            var content = map.scrollView.content.gameObject;
            // One icon set is shared by all nodes of this map.
            var icon = ScriptableObject.CreateInstance<HeistNodeIcon>();
            (icon.inactive, icon.active, icon.selectable, icon.depleted) = (Sprite("NodeInactive"), Sprite("NodeActive"), Sprite("NodeSelectable"), Sprite("NodeDepleted"));
            var nodes = positions.ToDictionary(n => n.Key, n => Node(content, n.Key, n.Value.x, n.Value.y, icon));
            foreach (var pair in connections)
            {
                var (from, to) = (nodes[pair[0]], nodes[pair[1]]);
                var connection = Part<HeistNodeConnectionControl>(content, pair[0] + "-" + pair[1]);
                connection.image = Part<Image>(connection.gameObject, "Line");
                (connection.inactive, connection.active, connection.interactive, connection.completed) = (Sprite("LineInactive"), Sprite("LineActive"), Sprite("LineInteractive"), Sprite("LineCompleted"));
                // The arrays are grown by copying for each connection, so a node's connectionsOut
                // and connectionsIn keep the order of the connections table; e.g. start's
                // out-connections lead to combat, then hacking.
                from.connectionsOut = from.connectionsOut.Append(connection).ToArray();
                to.connectionsIn = to.connectionsIn.Append(connection).ToArray();
            }
            // Hub nodes become waypoints. For every edge into a hub and every edge out of it, the
            // hub's transform is added to the source's waypointsOut and the target's waypointsIn.
            // For "start" in Heist 1, init_a.waypointsOut becomes [start] (Distinct drops the
            // duplicate from the second outgoing edge), and combat and hacking each get start in
            // waypointsIn. Hubs missing from a map, as in Heist 2, match no edges, so nodes[via]
            // is never looked up.
            foreach (var via in new[] { "start", "break_1", "break_2", "break_b", "vault_lock" })
            foreach (var from in connections.Where(c => c[1] == via))
            foreach (var to in connections.Where(c => c[0] == via))
            {
                nodes[from[0]].waypointsOut = nodes[from[0]].waypointsOut.Append(nodes[via].transform).Distinct().ToArray();
                nodes[to[1]].waypointsIn = nodes[to[1]].waypointsIn.Append(nodes[via].transform).Distinct().ToArray();
            }
            map.stages = new GenericDictionary<string, HeistMapStage>();
            // Nodes are grouped by stage name in first-seen order. Each group gets a Stage object,
            // its node array and a music event path such as "event:/Music/Heist/Vault". Only
            // stages other than Init get a timeline, so Heist 2 has none.
            foreach (var stageNodes in positions.GroupBy(n => n.Value.stage, n => nodes[n.Key]))
            {
                var stage = Part<HeistMapStage>(ui, "Stage " + stageNodes.Key);
                stage.nodes = stageNodes.ToArray();
                stage.soundEventName = "event:/Music/Heist/" + stageNodes.Key;
                if (stageNodes.Key != "Init") stage.timeline = StageTimeline(stage);
                map.stages.Add(stageNodes.Key, stage);
            }
            view.teamStatsTransform = Child(ui, "TeamStats").transform;
            view.teamPointersTransform = Child(content, "TeamPointers").transform;
            view.zoneTxt = (TextMeshProUGUI)Label(ui, "Zone");
            // One stats panel per team, at x 1700 and 1800, both at y 100.
            map.teamStatsControls = new List<TeamStatsControl> { TeamStats(ui, HeistTeam.TeamA, 1700), TeamStats(ui, HeistTeam.TeamB, 1800) };
            map.teamPointerPrefab = TeamPointer();
            map.alertnessDisplayControl = Alertness(ui);
            map.objectivesList = Objectives(ui);
            map.objectivesAnimator = Part<Animator>(ui, "ObjectivesPanel");
            map.assetsAnimator = Part<Animator>(ui, "AssetsPanel");
            map.assetsList = Child(map.assetsAnimator.gameObject, "List").transform;
            map.assetsEmptyList = Child(map.assetsAnimator.gameObject, "Empty");
            // The heist map registers a single loot key, "asset--positive", backed by the
            // LootAsset object under _prefabs.
            map.lootItemList = ScriptableObject.CreateInstance<LootItemList>();
            var asset = Part<LootItemControl>(_prefabs.gameObject, "LootAsset");
            asset.valueTranslate = Text(asset.gameObject, "Value");
            map.lootItemList.items.Add("asset--positive", asset);
            map.moneyText = Label(ui, "Money");
            map.eventObjectiveCompleteDirector = Director(ui, "ObjectiveComplete", Timeline(0));
            map.eventZoneUnlockedDirector = Director(ui, "ZoneUnlocked", Timeline(0));
            map.eventAlertTriggeredDirector = Director(ui, "AlertTriggered", Timeline(0));
            map.eventAlertnessIncreasedDirector = Director(ui, "AlertnessIncreased", Timeline(0));
            return map;
        }

        private static NodeItemControl Node(GameObject content, string name, float x, float y, HeistNodeIcon icon)
        {
            // Only the node named vault_lock becomes a LockItemControl, and it is also the only
            // node that gets the LockLine child below.
            var node = name == "vault_lock"
                ? Part<LockItemControl>(content, name, x, y, typeof(Button), typeof(NodeItemView))
                : Part<NodeItemControl>(content, name, x, y, typeof(Button), typeof(NodeItemView));
            var view = node.GetComponent<NodeItemView>();
            node.selectableComponent = node.GetComponent<Button>();
            view.currentIcon = icon;
            view.iconCanvasGroup = Part<CanvasGroup>(node.gameObject, "Icon");
            // The icon image is added to the Icon object that holds the canvas group, so fading
            // the group fades the image.
            view.image = view.iconCanvasGroup.gameObject.AddComponent<Image>();
            view.tooltip = Tooltip(node.gameObject, "Tooltip");
            view.objective = Part<CanvasGroup>(node.gameObject, "Objective");
            view.objectiveIcon = view.objective.gameObject.AddComponent<Image>();
            (view.mainObjectiveSprite, view.optionalOjectiveSprite) = (Sprite("ObjectiveMain"), Sprite("ObjectiveOptional"));
            view.objectiveTooltip = Tooltip(view.objective.gameObject, "Tooltip");
            if (node is LockItemControl) node.lockLineObjects = new[] { Child(node.gameObject, "LockLine") };
            return node;
        }

        /// <summary>
        /// Creates a one-second timeline whose only marker is a signal at 0.5 s. A SignalReceiver
        /// on the director's own object maps that signal to stage.ToggleNodes, so playing the
        /// director toggles the stage's nodes halfway through. playOnAwake is off, so nothing
        /// happens until the director is played. The receiver must stay on the director's object,
        /// because markers on the timeline itself notify receivers there.
        /// </summary>
        private static PlayableDirector StageTimeline(HeistMapStage stage)
        {
            var director = stage.gameObject.AddComponent<PlayableDirector>();
            director.playOnAwake = false;
            var signal = ScriptableObject.CreateInstance<SignalAsset>();
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var emitter = ScriptableObject.CreateInstance<SignalEmitter>();
            (emitter.time, emitter.asset, timeline.fixedDuration) = (0.5, signal, 1);
            timeline.markers.Add(emitter);
            director.playableAsset = timeline;
            var toggle = new UnityEvent();
            toggle.AddPersistentListener(stage.ToggleNodes);
            stage.gameObject.AddComponent<SignalReceiver>().AddReaction(signal, toggle);
            return director;
        }

        private static TeamStatsControl TeamStats(GameObject ui, HeistTeam team, float x)
        {
            // Each panel is named after the team, e.g. "StatsTeamA".
            var stats = Part<TeamStatsControl>(ui, "Stats" + team, x, 100, typeof(Animator), typeof(Image));
            stats.team = team;
            stats.hpStateTMP = Label(stats.gameObject, "HP");
            stats.deckBuilder = Addressables.Prefabs["DeckBuilder"].GetComponent<Agents.DeckBuilder.DeckBuilderControl>();
            stats.characterScreen = Addressables.Prefabs["CharacterScreen"].GetComponent<AlvoNia.Agents.CharacterScreen.CharacterScreenControl>();
            // Both buttons open their screens for the character "Alex", and the later assignment
            // places both at the same local position (0, 200).
            stats.deckBuilderBtn = Button(stats.gameObject, "DeckBuilder");
            stats.deckBuilderBtn.onClick.AddPersistentListener(stats.OpenDeckBuilder, "Alex");
            stats.characterScreenBtn = Button(stats.gameObject, "CharacterScreen");
            stats.characterScreenBtn.onClick.AddPersistentListener(stats.OpenCharacterScreen, "Alex");
            stats.deckBuilderBtn.transform.localPosition = stats.characterScreenBtn.transform.localPosition = new Vector3(0, 200, 0);
            return stats;
        }

        private static TeamPointerControl TeamPointer()
        {
            // The team pointer object is built under _prefabs with its own animator and image.
            var pointer = Part<TeamPointerControl>(_prefabs.gameObject, "TeamPointer", 0, 0, typeof(Animator));
            pointer.pointerImg = Part<Image>(pointer.gameObject, "Image");
            return pointer;
        }

        private static AlertnessControl Alertness(GameObject ui)
        {
            var alertness = Part<AlertnessControl>(ui, "Alertness");
            alertness.alertCircle = Part<Image>(alertness.gameObject, "Circle");
            alertness.alertIcon = Part<Image>(alertness.gameObject, "Icon");
            // Both the circle and the icon are listed in coloring, and alertColor is opaque red.
            alertness.coloring = new[] { alertness.alertCircle, alertness.alertIcon };
            (alertness.alertCircleOnSprite, alertness.alertIconAlerted, alertness.alertColor) = (Sprite("AlertCircleOn"), Sprite("AlertIconOn"), new Color(1, 0, 0, 1));
            alertness.alertCount = (TextMeshProUGUI)Label(alertness.gameObject, "Count");
            alertness.alertTextAlertness = (TextMeshProUGUI)Label(alertness.gameObject, "Alertness");
            alertness.alertTextAlert = (TextMeshProUGUI)Label(alertness.gameObject, "Alert");
            alertness.tooltipControl = Tooltip(alertness.gameObject, "Tooltip");
            return alertness;
        }

        private static ObjectivesListControl Objectives(GameObject ui)
        {
            // The list item object is built under _prefabs, and the headerOptionalbjectives field
            // gets the OptionalHeader child.
            var objectives = Part<ObjectivesListControl>(ui, "Objectives");
            objectives.list = Child(objectives.gameObject, "List").transform;
            objectives.headerMainObjectives = Child(objectives.gameObject, "MainHeader").transform;
            objectives.headerOptionalbjectives = Child(objectives.gameObject, "OptionalHeader").transform;
            var item = Part<ObjectivesListItemControl>(_prefabs.gameObject, "Objective", 0, 0, typeof(Animator));
            item.animator = item.GetComponent<Animator>();
            item.title = Plate(item.gameObject, "Title");
            item.titleDark = Plate(item.gameObject, "TitleDark");
            item.descriptionTranslate = Text(item.gameObject, "Description");
            item.checkImg = Part<Image>(item.gameObject, "Check");
            objectives.listItemPrefab = item;
            return objectives;
        }
    }
}
