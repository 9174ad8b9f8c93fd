using Agents.Common.Cards.CardInstance;
using Agents.UI.Components;
using AlvoNia.Agents.Common;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using ProGenesis;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Agents.Daily;
using Agents.Main;
using Agents.UI.Screens.Generic;
using Agents.UI.Layout;
using Agents.Common.Data;
using Agents.Common.VFX;
using HG.Extensions;
using Agents.Common.Cards.CardPile;
using Agents.Common.Cards.CardPile.DrawPile;
using Agents.Common.Cards.CardPile.LimboPile;
using Agents.Common.Cards.CardPile.TrashPile;
using Agents.Common.Cards.CardPile.VaporPile;
using Agents.Common.Cards.CardPile.DiscardPile;
using Agents.Common.Combat.HeistCards.Traps;
using Agents.Common.Combat.HeistCards.Mechanics.DoorLock;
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
using Agents.Common.Music;
using Agents.Common.MusicV2;
using Agents.Common.VFXPooling;
using Agents.DataIO.Localization.Transformations;
using Agents.Common.Packaging;
using Agents.Common.Quests;
using Agents.DataIO;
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
using Agents.Episode.MODS;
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
using Agents.HeistEvents;
using Agents.HeistEvents.Agent;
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
using Agents.HeistEvents.UI.Nodes;
using Agents.Merchant;
using Agents.Merchant.Unified;
using Agents.Merchant.Unified.OfferProfiles;
using Agents.Quest;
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
using Agents.UI.Components.Beartrap;
using Agents.UI.Components.Timers;
using Agents.UI.Components.Tooltips;
using Agents.UI.ContextualIcons;
using Agents.UI.Fonts;
using Agents.UI.Generics;
using Agents.UI.Localization;
using Agents.UI.MapUI;
using Agents.UI.PanZoom;
using Agents.UI.ResourceLoading;
using Agents.UI.SafeArea;
using Agents.UI.Screens.ConfirmationDialog;
using Agents.UI.Screens.HackNode;
using Agents.UI.Screens.MinigameNode;
using Agents.UI.Screens.PickLockNode;
using Agents.UI.Screens.VersusIndicatorScreen;
using Agents.UI.Testing;
using Agents.Utilities;
using Agents.Utilities.Unity;
using Agents.World;
using SaveLoadSystem.Core;
using Debug = UnityEngine.Debug;

namespace Agents.DeckBuilder.CardsList
{
    public class CardListItemControl : ChildControl<DeckBuilderControl, Model, Model, View>, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] public TextMeshProUGUI cardApCostTMP;
        [SerializeField] public Translate cardTitleTranslate;
        [SerializeField] public Image cardTypeImg;
        [SerializeField] public GenericDictionary<CardInstanceStats.CardType, Sprite> cardTypeSprites;
        [HideInInspector] public ScreenRecord record;
        [SerializeField] public IndicatorsControl indicators;
        [SerializeField] public GameObject titleBackgroundType;
        [SerializeField] public GameObject titleBackgroundNoType;

        public CardInstanceControl cardPreview;

        public void SetCard(ScreenRecord record)
        {
            this.record = record;

            CardInstanceStats cardInstanceStats = record.cardDefinition.cardPrefab.ObtainStats();

            cardTitleTranslate.SetTextId(record.cardDefinition.cardPrefab.TitleId());
            if (cardApCostTMP != null) cardApCostTMP.text = cardInstanceStats.APCost().ToString();

            bool hasType = cardTypeSprites.ContainsKey(cardInstanceStats.type);
            if (hasType)
            {
                cardTypeImg.sprite = cardTypeSprites[cardInstanceStats.type];
            }
            cardTypeImg.gameObject.SetActive(hasType);
            if (titleBackgroundType != null)
            {
                titleBackgroundType.SetActive(hasType);
            }
            if (titleBackgroundNoType != null)
            {
                titleBackgroundNoType.SetActive(!hasType);
            }

            record.SubscribeUpdate(CardUpdated);
        }

        void CardUpdated(ScreenRecord record)
        {
            for (int i = 0; i < 3; i++)
            {
                IndicatorsControl.IndicatorState indicatorState = IndicatorsControl.IndicatorState.None;

                if (record.cardDefinition.Limit > i)
                {
                    if (record.cardDefinition.Count >= i + 1)
                    {
                        indicatorState = IndicatorsControl.IndicatorState.Full;
                    }
                    else
                    {
                        indicatorState = IndicatorsControl.IndicatorState.Empty;
                    }
                }

                indicators.SetIndicator(i, indicatorState);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!MainControl.IsGamepadOn())
            {
                RootControl.SetSelected(gameObject);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!MainControl.IsGamepadOn())
            {
                RootControl.SetSelected(null);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                RootControl.RemoveCard(record);
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            RootControl.SelectedListItem(this);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            RootControl.SelectedListItem(null);
        }

        public void RemovePreview()
        {
            cardPreview.gameObject.SetActive(false);
            cardPreview.transform.SetParent(transform, false);
        }

        public CardInstanceControl GetPreview()
        {
            if (ReferenceEquals(cardPreview, null))
            {
                cardPreview = Instantiate(record.cardInstanceControl, transform);
                cardPreview.gameObject.SetActive(false);
                cardPreview.ObtainView().SetScale(Vector3.one);
            }

            return cardPreview;
        }
    }
}
