/*
 * Builds the campaign screens (hub, world map, Riviera, debrief event and masterplan) in code and
 * registers each under a name. Build must run first in this class: it takes the Hub screen's
 * parent as the container for shared helper objects and creates the objective row there, which
 * every Objectives call reuses. Each screen method wires child objects, positions and button
 * callbacks onto its control component and returns it for registration. Screen names are plain
 * strings, so the name given to Register and the string a button opens, such as "Riviera", have to
 * stay equal.
 */
using System.Collections.Generic;
using Agents.Common;
using Agents.Hub;
using Agents.Hub.Character;
using Agents.Main;
using Agents.Masterplan;
using Agents.UI.Components;
using Agents.WorldMap;
using Agents.WorldMap.MissionIcon;
using Agents.WorldMap.MissionModal;
using AlvoNia.Agents.Riviera;
using AlvoNia.Agents.UI.Components;
using CALRIVAN.Generics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static Start.MainScene;

namespace Start
{
    public static class CampaignPrefabs
    {
        /// <summary>
        /// Container that shared helper objects, such as the objective row and the navigation
        /// arrow, are created under; set in Build from the Hub screen's parent.
        /// </summary>
        private static GameObject _prefabs;
        /// <summary>
        /// Objective row template handed to every objectives list; null until Build creates it, so
        /// Objectives must not run earlier.
        /// </summary>
        private static IntermissionObjectivesListItem _objectiveItem;

        public static void Build(MainControl control)
        {
            var hub = Screen<HubControl>("Hub");
            // The container has to be assigned before ObjectiveItem and the screen builders, which
            // all create objects under it.
            _prefabs = hub.transform.parent.gameObject;
            _objectiveItem = ObjectiveItem();
            Register("Hub", Hub(hub).gameObject);
            Register("WorldMap", WorldMap().gameObject);
            Register("Riviera", Riviera().gameObject);
            Register("DebriefEvent", IntermissionEvent("DebriefEvent", "debrief").gameObject);
            // Only the masterplan is also added to the control's screen map and given a button in
            // the pause menu.
            control.screenMap.Add("Masterplan", Register("Masterplan", Masterplan().gameObject));
            Button(control.pauseMenuControl.UI.gameObject, "Masterplan", control.pauseMenuControl.OpenMasterplan);
        }

        private static IntermissionObjectivesListItem ObjectiveItem()
        {
            // The row is built under the container rather than inside a screen: a nameplate title
            // with its own text child, a description and a toggle. GetComponent returns null where
            // Child did not attach the listed type, leaving that field empty.
            var item = Child(_prefabs, "ObjectiveItem", typeof(Animator), typeof(IntermissionObjectivesListItem)).GetComponent<IntermissionObjectivesListItem>();
            item.title = Child(item.gameObject, "Title", typeof(Nameplate)).GetComponent<Nameplate>();
            item.title.text = Child(item.title.gameObject, "Text", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            item.description = Text(item.gameObject, "Description");
            item.toggle = Child(item.gameObject, "Toggle", typeof(Toggle)).GetComponent<Toggle>();
            return item;
        }

        private static IntermissionObjectivesList Objectives(GameObject ui)
        {
            var objectives = Child(ui, "Objectives", typeof(Animator), typeof(IntermissionObjectivesList)).GetComponent<IntermissionObjectivesList>();
            objectives.animator = objectives.GetComponent<Animator>();
            objectives.layout = Child(objectives.gameObject, "Layout", typeof(FlowLayoutGroup)).GetComponent<FlowLayoutGroup>();
            objectives.itemPrefab = _objectiveItem;
            return objectives;
        }

        /// <summary>
        /// Sets a local position on the z = 0 plane and returns the same object so calls can be
        /// nested.
        /// </summary>
        private static GameObject At(GameObject gameObject, float x, float y)
        {
            gameObject.transform.localPosition = new Vector3(x, y, 0);
            return gameObject;
        }

        private static HubControl Hub(HubControl hub)
        {
            hub.gameObject.AddComponent<Model>();
            hub.gameObject.AddComponent<HubView>();
            var ui = hub.UI.gameObject;
            hub.scrollView = Scroll(ui, "ScrollView", 3840, 2160);
            hub.objectivesList = Objectives(ui);
            // Two clickable characters inside the 3840 by 2160 scroll content: contact at x = 600
            // and debrief at x = -600, both at y = 300. The debrief name matches the event id the
            // DebriefEvent screen finishes.
            foreach (var eventName in new[] { "contact", "debrief" })
            {
                var character = At(Child(hub.scrollView.content.gameObject, eventName, typeof(Image), typeof(HubCharacterEvent)), eventName == "contact" ? 600 : -600, 300).GetComponent<HubCharacterEvent>();
                character.eventName = eventName;
                character.outlineRenderer = Child(character.gameObject, "Outline");
                // The outline starts hidden; the Marker object and the Image component are the
                // parts handed to HubCharacterEvent as its enabled objects and scripts.
                character.outlineRenderer.SetActive(false);
                character.enabledGameObjects = new[] { Child(character.gameObject, "Marker") };
                character.enabledScripts = new MonoBehaviour[] { character.GetComponent<Image>() };
            }
            var buttons = Child(ui, "Buttons");
            Button(buttons, "WorldMap", hub.OpenWorldMap);
            Button(buttons, "DeckBuilder", hub.OpenDeckBuilder);
            Button(buttons, "CharacterScreen", hub.OpenCharacterScreen);
            Button(buttons, "BlackMarket", hub.OpenBlackMarket);
            Button(buttons, "Masterplan", hub.OpenMasterplan);
            return hub;
        }

        private static WorldMapControl WorldMap()
        {
            var map = Screen<WorldMapControl>("WorldMap");
            var ui = map.UI.gameObject;
            map.scrollView = Scroll(ui, "ScrollView", 3840, 2160);
            var content = map.scrollView.content.gameObject;
            map.sceneTransform = content.transform;
            // The focus point sits at (-480, -270) and the single heist icon at (-1200, -600),
            // both in content-local coordinates.
            At(Child(content, "FocusPoint", typeof(WorldMapFocusPoint)), -480, -270);
            var icon = At(Child(content, "heist_1", typeof(Image), typeof(Button), typeof(HeistIconControl)), -1200, -600).GetComponent<HeistIconControl>();
            icon.index = 1;
            icon.heistId = "heist_1";
            // Each MissionModal call builds a fresh modal screen, so every icon built this way
            // owns its own dialog.
            icon.missionModal = MissionModal();
            // The navigation arrow template lives in the shared container, not in the map content.
            icon.navigationArrowPrefab = Child(_prefabs, "NavigationArrow", typeof(Image));
            icon.GetComponent<Button>().onClick.AddPersistentListener(icon.EnterHeist);
            map.objectivesList = Objectives(ui);
            map.navigationTransform = (RectTransform)Child(ui, "Navigation").transform;
            Button(ui, "Back", map.BackToHub);
            // The persistent listener carries "Riviera" as its argument, which must equal the name
            // Riviera is registered under in Build.
            Button(ui, "Riviera").onClick.AddPersistentListener(map.OpenScreen, "Riviera");
            return map;
        }

        private static MissionModalControl MissionModal()
        {
            var modal = Screen<MissionModalControl>("MissionModal");
            modal.OverrideEscape = true;
            var dialog = Child(modal.UI.gameObject, "Dialog", typeof(DialogControl)).GetComponent<DialogControl>();
            // The dialog starts hidden. GetComponent<HGButton> needs the objects made by Button to
            // carry an HGButton, or primaryBtn and closingX stay null.
            dialog.gameObject.SetActive(false);
            dialog.primaryBtn = Button(dialog.gameObject, "Confirm", modal.SetHeist).GetComponent<HGButton>();
            dialog.closingX = Button(dialog.gameObject, "Dismiss", modal.Dismiss).GetComponent<HGButton>();
            modal.dialog = dialog;
            return modal;
        }

        private static RivieraControl Riviera()
        {
            var riviera = Screen<RivieraControl>("Riviera");
            riviera.OverrideEscape = true;
            riviera.scrollView = Scroll(riviera.UI.gameObject, "ScrollView", 3840, 2160);
            riviera.objectivesList = Objectives(riviera.UI.gameObject);
            Button(riviera.UI.gameObject, "Back", riviera.BackToWorldMap);
            return riviera;
        }

        /// <summary>
        /// A generic screen plus an IntermissionControl added at build time; the Finish listener
        /// stores eventId as its argument, so each intermission screen finishes exactly one event
        /// id, here "debrief".
        /// </summary>
        private static SimpleScreenControl IntermissionEvent(string name, string eventId)
        {
            var screen = Screen<SimpleScreenControl>(name);
            var intermission = screen.gameObject.AddComponent<IntermissionControl>();
            Button(screen.UI.gameObject, "Finish").onClick.AddPersistentListener(intermission.FinishIntermissionEvent, eventId);
            return screen;
        }

        private static MasterplanControl Masterplan()
        {
            var masterplan = Screen<MasterplanControl>("Masterplan");
            masterplan.OverrideEscape = true;
            var ui = masterplan.UI.gameObject;
            masterplan.databaseView = Child(ui, "Database");
            // The database panel starts hidden and is shown through the Database button, which
            // calls ToggleDatabaseView.
            masterplan.databaseView.SetActive(false);
            masterplan.tabController = Child(masterplan.databaseView, "Tabs", typeof(TabController)).GetComponent<TabController>();
            // The tab list is replaced, not appended to, so it holds exactly Characters and
            // Heists. Each tab's animator is a child of the tab controller, and its content is the
            // tag plus Content child of the database view, e.g. CharactersContent.
            masterplan.tabController.tabs = new List<TabController.TabItem>();
            foreach (var tag in new[] { "Characters", "Heists" })
                masterplan.tabController.tabs.Add(new TabController.TabItem
                {
                    tabTag = tag,
                    tabAnimator = Child(masterplan.tabController.gameObject, tag, typeof(Animator)).GetComponent<Animator>(),
                    tabContent = (RectTransform)Child(masterplan.databaseView, tag + "Content").transform
                });
            masterplan.viewButton = Button(ui, "Database", masterplan.ToggleDatabaseView);
            masterplan.backButton = Button(ui, "Back", masterplan.Dismiss);
            return masterplan;
        }
    }
}
