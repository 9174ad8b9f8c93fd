using Agents.Main;
using CALRIVAN.Generics;
using Agents.Common.Data;
using Agents.Common.Combat.HeistCards.Traps;
using Agents.Common.Combat.HeistCards.Mechanics.DoorLock;
using Agents.Common.Cards.CardPile;
using Agents.Common.Cards.CardPile.DrawPile;
using Agents.Common.Cards.CardPile.LimboPile;
using Agents.Common.Cards.CardPile.TrashPile;
using Agents.Common.Cards.CardPile.VaporPile;
using Agents.Common.Cards.CardPile.DiscardPile;
using Agents.Common.Cards.CardInstance;
using Agents.Common.Cards.CardInstance.CardInstanceBehavior;
using Agents.Common.Cards.CardInstance.CardInstanceBehavior.CardEffects;
using Agents.Common.Combat.CombatEvent;
using Agents.Common.Combat.CombatEvent.CombatEvents;
using Agents.Common.Combat.HeistCards;
using Agents.Common.Data.Abilities;
using Agents.Common.Combat.PopupTexts;
using Agents.Common.Combat.Participants.Enemies;
using Agents.Common.Combat.Participants.Players;
using Agents.Common.Data.Attributes;
using Agents.Common.Data.Backpacks;
using Agents.Common.Data.Currencies;
using Agents.Common.Data.Experience;
using Agents.Common.Data.Health;
using Agents.Common.Data.ActionPoints;
using Agents.Common.Data.Inventory;
using Agents.Common.Data.Modifiers;
using Agents.Common.Data.Movement;
using Agents.Common.Data.PlayerStates;
using Agents.Common.Data.StatBlock;
using Agents.Common.Data.Targeting;
using Agents.Common.Strategy.EntryPoint;
using Agents.Common.Strategy.Versatility;
using Agents.Common.Strategy.Requisitions;
using Agents.Common.Input;
using Agents.Common.UI.Clipping;
using Agents.Common.UI.ExpeditionMap;
using Agents.Common.UI.Fading;
using Agents.Common.UI.Stamps;
using Agents.Common.UI.Tooltips;
using Agents.Common.UI.Vfx;
using Agents.Common.VFX;
using Agents.Common.VFXPooling;
using Agents.Common.Packaging;
using Agents.Common.Quests;
using Agents.Episode;
using Agents.Episode.CharacterSelect;
using Agents.Episode.Effects;
using Agents.Episode.Effects.Contracts;
using Agents.Episode.Effects.Events;
using Agents.Episode.Effects.Force;
using Agents.Episode.Effects.Loot;
using Agents.Episode.Effects.LootItems;
using Agents.Episode.Effects.Mods;
using Agents.Episode.Effects.Reinforcements;
using Agents.Episode.Episodes.GamblerJailBreak;
using Agents.Episode.Episodes.GamblerJailBreak.Encounters.Alarm;
using Agents.Episode.Episodes.GamblerJailBreak.Encounters.Boss;
using Agents.Episode.Episodes.GamblerJailBreak.Encounters.Cargo;
using Agents.Episode.Episodes.GamblerJailBreak.Encounters.Civilians;
using Agents.Episode.Episodes.GamblerJailBreak.Encounters.Entrance;
using Agents.Episode.Episodes.GamblerJailBreak.Encounters.Events;
using Agents.Episode.Episodes.GamblerJailBreak.Encounters.Patrol;
using Agents.Episode.Modifiers;
using Agents.Episode.MODS.Challenge;
using Agents.Episode.MODS.Config;
using Agents.Episode.MODS.Facilities;
using Agents.Episode.MODS.FloorElements;
using Agents.Episode.MODS.Rewards;
using Agents.Episode.Nodes;
using Agents.Episode.Nodes.ActionNode;
using Agents.Episode.Nodes.Components.Escalator;
using Agents.Episode.Nodes.DocumentNode;
using Agents.Episode.Nodes.EscapeNode;
using Agents.Episode.Nodes.HackNode;
using Agents.Episode.Nodes.PatrolNode;
using Agents.Episode.Nodes.PersuasionNode;
using Agents.Episode.Nodes.PickLockNode;
using Agents.Episode.Nodes.PickPocketNode;
using Agents.Episode.Nodes.StealthNode;
using Agents.Episode.Nodes.SubdueNode;
using Agents.Episode.Nodes.TelekinesisNode;
using Agents.Episode.Nodes.TrapNode;
using Agents.Episode.Nodes.TripEncounterNode;
using Agents.Episode.Offers;
using Agents.Episode.Rewards;
using Agents.Episode.ScriptedEvents;
using Agents.Episode.Weather;
using Agents.HeistCards;
using Agents.HeistEvents.Combat.Cards;
using Agents.HeistEvents.Combat.Cards.Card;
using Agents.HeistEvents.Combat.Cards.Card.Attack;
using Agents.HeistEvents.Combat.Cards.Card.Defend;
using Agents.HeistEvents.Combat.Cards.Card.RogueUtility;
using Agents.HeistEvents.Combat.Cards.CardObject;
using Agents.HeistEvents.Combat.Cards.CardObject.RogueUtility;
using Agents.HeistEvents.Combat.CombatCards;
using Agents.HeistEvents.Combat.CombatCards.CardActions;
using Agents.HeistEvents.Combat.CombatLogging;
using Agents.HeistEvents.Combat.Enemies;
using Agents.HeistEvents.Combat.Enemies.EnemiesTypes;
using Agents.HeistEvents.Combat.Enemies.EnemiesTypes.DoofusV1;
using Agents.HeistEvents.Combat.Enemies.States;
using Agents.HeistEvents.Combat.Participants;
using Agents.HeistEvents.Combat.Participants.Players;
using Agents.HeistEvents.Combat.Participants.Players.Characters;
using Agents.HeistEvents.Hostages;
using Agents.HeistEvents.Service;
using Agents.HeistEvents.Service.BehaviorTree;
using Agents.HeistEvents.Service.BehaviorTree.Behaviors;
using Agents.HeistEvents.Service.StateMachine;
using Agents.HeistEvents.Service.StateMachine.StateMachineNameSpace;
using Agents.Merchant;
using Agents.Merchant.Unified;
using Agents.Merchant.Unified.OfferProfiles;
using Agents.Quest;
using Agents.Daily;
using Agents.Progression;
using Agents.Sosa;
using Agents.Store;
using Agents.Store.Customization;
using Agents.Store.Customization.Beatheads;
using Agents.Store.Customization.Beatheads.Color;
using Agents.Store.Customization.Icons;
using Agents.Store.Customization.Pets;
using Agents.Store.Customization.Trackers;
using Agents.UI.BaseComponents;
using Agents.UI.Components;
using Agents.UI.Components.Tooltips;
using Agents.UI.Fonts;
using Agents.UI.Generics;
using Agents.UI.Localization;
using Agents.UI.MapUI;
using Agents.UI.PanZoom;
using Agents.UI.ResourceLoading;
using Agents.UI.SafeArea;
using Agents.UI.Screens.ConfirmationDialog;
using Agents.UI.Screens.Generic;
using Agents.UI.Screens.HackNode;
using Agents.UI.Screens.MinigameNode;
using Agents.UI.Screens.PickLockNode;
using Agents.UI.Screens.VersusIndicatorScreen;
using Agents.UI.Testing;
using Agents.Utilities;
using Agents.Utilities.Unity;
using Agents.World;
using UnityEngine;

namespace Agents.HeistEvents
{
    public class HeistEventScreenControl<TModel, TView> : ScreenControl<TModel, TView> where TModel : Model where TView : View
    {
        public void FinalizeNode()
        {
            MainControl.FinishActiveNode();
        }

        public void FailNode()
        {
            MainControl.FailActiveNode();
        }

        public void DevIncreaseAlertness()
        {
            MainControl.CurrentProgressScope().IncreaseAlertness(1);
        }
    }

    public class HeistEventScreenControl : HeistEventScreenControl<Model, View>
    {
    }
}
