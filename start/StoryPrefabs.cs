/*
 * Assembles the story event screens (dialogue, contact dialogue, choice, cutscene and the exit
 * screen) from named child objects. It registers them in Addressables.Prefabs or in the main
 * control's screen map. Build makes one failed-result screen first and hands it to both dialogues
 * and the choice screen, so they share it. The dialogue and choice screens get their actor, text
 * bubble and choice item prefabs from the small helpers. The cutscene gets a timeline that drives
 * its subtitles through signal markers.
 */
using System.Collections.Generic;
using Agents.Common;
using Agents.HeistEvents.Choice;
using Agents.HeistEvents.Choice.ChoicesList;
using Agents.HeistEvents.Combat.EncounterResult;
using Agents.HeistEvents.Cutscene;
using Agents.HeistEvents.Dialogue;
using Agents.HeistEvents.Dialogue.Actor;
using Agents.HeistEvents.Dialogue.Text;
using Agents.HeistEvents.Exit;
using Agents.Main;
using Agents.Misc;
using Agents.UI.Components;
using Animation.Timeline;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Spine.Unity;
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
    public static class StoryPrefabs
    {
        /// <summary>
        /// Length of the cutscene timeline in seconds; the subtitle markers at 0.5 and 1.5 lie
        /// inside it.
        /// </summary>
        public const float CutsceneDuration = 3f;

        public static void Build(MainControl main)
        {
            var failed = Failed();
            Addressables.Prefabs["Dialogue"] = Dialogue("Dialogue", failed, "Guard").gameObject;
            var contact = Dialogue("ContactEvent", failed, "Contact");
            // The contact dialogue's graph is loaded synchronously from the intermission_1_contact
            // asset before the prefab is registered.
            contact.dialogueGraph = Addressables.LoadAssetAsync<TextAsset>("intermission_1_contact").WaitForCompletion();
            // Replacing the first exit event drops the FinalizeNode listener that Dialogue added,
            // so leaving this dialogue finishes the contact intermission instead.
            contact.exitEvents[0] = new UnityEvent();
            contact.exitEvents[0].AddPersistentListener(contact.gameObject.AddComponent<IntermissionControl>().FinishIntermissionEvent, "contact");
            Addressables.Prefabs["ContactEvent"] = contact.gameObject;
            Addressables.Prefabs["Choice"] = Choice(failed).gameObject;
            Addressables.Prefabs["Cutscene"] = Cutscene().gameObject;
            var exit = Screen<ExitControl>("DemoExitScreen");
            // The exit screen is the one screen here added to screenMap, through Register.
            Button(exit.UI.gameObject, "MainMenu", exit.ExitToMainMenu).GetComponent<HGButton>().textId = "ui.exit.buttons.main_menu";
            main.screenMap.Add("DemoExitScreen", Register("DemoExitScreen", exit.gameObject));
        }

        /// <summary>
        /// Returns the named child already deactivated.
        /// </summary>
        private static GameObject Hidden(GameObject parent, string name)
        {
            var child = Child(parent, name);
            child.SetActive(false);
            return child;
        }

        private static EventResultControl Failed()
        {
            var failed = Screen<EventResultControl>("EventFailed");
            failed.mainButton = Button(failed.UI.gameObject, "Continue");
            return failed;
        }

        /// <summary>
        /// Actors start inactive, with their Spine skeleton set to the idle animation and
        /// currentColor fixed.
        /// </summary>
        private static ActorControl Actor(GameObject parent, string name, ActorColor color)
        {
            var actor = Get<ActorControl>(parent, name, typeof(SkeletonAnimation));
            actor.gameObject.SetActive(false);
            actor.currentColor = color;
            actor.skeletonAnimation = actor.GetComponent<SkeletonAnimation>();
            actor.skeletonAnimation.AnimationName = "idle";
            return actor;
        }

        /// <summary>
        /// Sprite names are built from the colour, so ActorColor.Blue gives BubbleBlue and
        /// BorderBlue; each colour gets one pair.
        /// </summary>
        private static TextBubbleControl Bubble(string name)
        {
            var bubble = Get<TextBubbleControl>(_prefabs.gameObject, name, typeof(Model), typeof(TextBubbleView));
            var view = bubble.GetComponent<TextBubbleView>();
            view.textTranslate = Text(bubble.gameObject, "Text");
            view.backgroudImage = Get<Image>(bubble.gameObject, "Background");
            view.borderImage = Get<Image>(bubble.gameObject, "Border");
            foreach (var color in new[] { ActorColor.Blue, ActorColor.Red })
            {
                view.backgrounds.Add(color, Sprite("Bubble" + color));
                view.borders.Add(color, Sprite("Border" + color));
            }
            return bubble;
        }

        /// <summary>
        /// The prerequisite and outcome sections start hidden. The four prerequisite icons and
        /// three event sprites are plain named sprites.
        /// </summary>
        private static ChoiceListItemControl ChoiceItem(string name)
        {
            var item = Get<ChoiceListItemControl>(_prefabs.gameObject, name, typeof(Image), typeof(Button));
            item.button = item.GetComponent<Button>();
            item.choiceTextTranslate = Text(item.gameObject, "Text");
            item.prerequisiteGO = Hidden(item.gameObject, "Prerequisite");
            item.prerequisiteValueText = Get<TextMeshProUGUI>(item.prerequisiteGO, "Value");
            item.prerequisiteNameplate = Plate(item.prerequisiteGO, "Name");
            item.prerequisiteIconImg = Get<Image>(item.prerequisiteGO, "Icon");
            (item.prerequisiteMoneyIcon, item.prerequisiteAlertnessIcon, item.prerequisiteAssetIcon, item.prerequisiteHPIcon) = (Sprite("Money"), Sprite("Alertness"), Sprite("Asset"), Sprite("HP"));
            item.outcomeEventGO = Hidden(item.gameObject, "Outcome");
            item.outcomeEventNameplate = Plate(item.outcomeEventGO, "Name");
            item.outcomeEventIconImg = Get<Image>(item.outcomeEventGO, "Icon");
            (item.eventCombatSprite, item.eventHackingSprite, item.eventDialogueSprite) = (Sprite("Combat"), Sprite("Hacking"), Sprite("Dialogue"));
            return item;
        }

        /// <summary>
        /// other names the second actor, coloured red, beside Alex in blue. The failed screen is
        /// shared rather than built for each dialogue.
        /// </summary>
        private static DialogueControl Dialogue(string name, EventResultControl failed, string other)
        {
            var dialogue = Screen<DialogueControl>(name);
            dialogue.gameObject.AddComponent<Model>();
            var view = dialogue.gameObject.AddComponent<DialogueView>();
            var ui = dialogue.UI.gameObject;
            var click = Button(ui, "ClickArea", dialogue.OnPointerClick);
            // The Image gives the 1920 by 1080 click area a graphic that can receive pointer
            // clicks, which go to OnPointerClick.
            click.gameObject.AddComponent<Image>();
            ((RectTransform)click.transform).sizeDelta = new Vector2(1920, 1080);
            dialogue.actors = new[] { Actor(ui, "Alex", ActorColor.Blue), Actor(ui, other, ActorColor.Red) };
            var exit = new UnityEvent();
            // The default exit event finalizes the current node; ContactEvent replaces it.
            exit.AddPersistentListener(dialogue.FinalizeNode);
            dialogue.exitEvents = new List<UnityEvent> { exit };
            dialogue.leftActorTitle = Child(ui, "LeftTitle");
            dialogue.leftActorTitleText = Get<TextMeshProUGUI>(dialogue.leftActorTitle, "Text");
            dialogue.rightActorTitle = Child(ui, "RightTitle");
            dialogue.rightActorTitleText = Get<TextMeshProUGUI>(dialogue.rightActorTitle, "Text");
            dialogue.continueIndicator = Child(ui, "Continue");
            dialogue.scrollView = Scroll(ui);
            dialogue.failedScreenHelper = failed;
            // Text bubbles are laid out vertically in the scroll view's content.
            view.textContent = dialogue.scrollView.content.gameObject.AddComponent<VerticalLayoutGroup>();
            view.textBubbleLeftPrefab = Bubble("TextBubbleLeft");
            view.textBubbleRightPrefab = Bubble("TextBubbleRight");
            view.choicesContent = Get<VerticalLayoutGroup>(ui, "Choices");
            view.choiceButtonPrefab = ChoiceItem("DialogueChoice");
            view.specialButtonPrefab = ChoiceItem("DialogueSpecialChoice");
            return dialogue;
        }

        private static ChoiceControl Choice(EventResultControl failed)
        {
            var choice = Screen<ChoiceControl>("Choice");
            choice.gameObject.AddComponent<Model>();
            var view = choice.gameObject.AddComponent<ChoiceView>();
            var ui = choice.UI.gameObject;
            choice.scrollView = Scroll(ui);
            choice.failedScreenHelper = failed;
            choice.actors = new[] { Actor(ui, "Alex", ActorColor.Blue) };
            // Unlike in the dialogues, the single actor is shown from the start.
            choice.actors[0].gameObject.SetActive(true);
            choice.imagesTransform = Child(ui, "Images").transform;
            foreach (var image in new[] { "Start", "Vault" }) Get<Animator>(choice.imagesTransform.gameObject, image);
            // currentImage starts at the Start child; both Start and Vault carry an Animator.
            choice.currentImage = choice.imagesTransform.Find("Start");
            var (from, to) = (ScriptableObject.CreateInstance<TrackAsset>(), ScriptableObject.CreateInstance<TrackAsset>());
            // The image switch timeline lasts 0.5 seconds over two empty tracks. The guards
            // animation is a separate 2 second timeline under the key guards.
            choice.imageSwitchDirector = Director(ui, "ImageSwitch", Timeline(0.5, from, to));
            choice.animations = new GenericDictionary<string, PlayableDirector> { { "guards", Director(ui, "Guards", Timeline(2)) } };
            choice.choicesGameObject = Child(ui, "Choices");
            view.choicesContent = Get<VerticalLayoutGroup>(choice.choicesGameObject, "List", typeof(CanvasGroup));
            view.choicesGroup = view.choicesContent.GetComponent<CanvasGroup>();
            view.choiceButtonPrefab = ChoiceItem("Choice");
            view.assignmentTitleTranslate = Text(ui, "Title");
            view.assignmentTextDrawer = Get<TextDrawer>(choice.scrollView.content.gameObject, "Text", typeof(TextMeshProUGUI));
            // Text is drawn at a speed of 0.05, and TextDrawn is called when drawing finishes.
            view.assignmentTextDrawer.speed = 0.05f;
            view.assignmentTextDrawer.scrollView = choice.scrollView;
            view.assignmentTextDrawer.textDrawingFinished.AddPersistentListener(choice.TextDrawn);
            choice.lootOutcomesObject = Hidden(ui, "Outcomes");
            choice.lootOutcomesRoot = Child(choice.lootOutcomesObject, "List").transform;
            choice.lootOutcomePrefab = Get<OutcomeListItemControl>(_prefabs.gameObject, "Outcome");
            choice.lootItemList = ScriptableObject.CreateInstance<LootItemList>();
            // Loot items are keyed by outcome, with prefabs named Loot plus the key, such as Loot
            // hp--negative.
            foreach (var key in new[] { "asset--positive", "hp--negative" })
            {
                var item = Get<LootItemControl>(_prefabs.gameObject, "Loot " + key);
                item.valueTranslate = Text(item.gameObject, "Value");
                choice.lootItemList.items.Add(key, item);
            }
            return choice;
        }

        private static CutsceneControl Cutscene()
        {
            var cutscene = Screen<CutsceneControl>("Cutscene");
            var ui = cutscene.UI.gameObject;
            // Escape is overridden, and the cutscene can be paused through the CutscenePause
            // screen built below.
            cutscene.OverrideEscape = true;
            cutscene.pauseable = true;
            cutscene.subtitles = Child(ui, "Subtitles");
            var subtitle = Text(cutscene.subtitles, "Text");
            var signal = ScriptableObject.CreateInstance<SignalAsset>();
            var track = ScriptableObject.CreateInstance<TrackAsset>();
            // Each marker carries a subtitle translation id at its time, and all of them share one
            // signal asset.
            foreach (var (time, line) in new[] { (0.5, "heists.heist_1.nodes.cutscene.subtitle_1"), (1.5, "heists.heist_1.nodes.cutscene.subtitle_2") })
            {
                var emitter = ScriptableObject.CreateInstance<SignalEmitterWithString>();
                (emitter.time, emitter.asset, emitter.parameter) = (time, signal, line);
                track.markers.Add(emitter);
            }
            var pair = new SignalReceiverForString.SignalAssetEventPair { signalAsset = signal, events = new SignalReceiverForString.SignalAssetEventPair.ParameterizedEvent() };
            // The receiver on the subtitle object passes each marker's string to SetTextId, so the
            // subtitle changes at 0.5 and 1.5 seconds.
            pair.events.AddPersistentListener(subtitle.SetTextId);
            subtitle.gameObject.AddComponent<SignalReceiverForString>().signalAssetEventPairs = new[] { pair };
            cutscene.timeline = Director(ui, "Timeline", Timeline(CutsceneDuration, track));
            // Binding the track to the subtitle object lets its markers reach the receiver there;
            // without the binding the signals have no target.
            cutscene.timeline.SetGenericBinding(track, subtitle.gameObject);
            var pause = Screen<CutscenePauseControl>("CutscenePause");
            Button(pause.UI.gameObject, "Skip", pause.SkipCutscene);
            cutscene.cutscenePause = pause;
            return cutscene;
        }
    }
}
