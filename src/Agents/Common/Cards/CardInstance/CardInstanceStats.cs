/*
 * Holds the per-instance state of a card: deck and owner data, its type and color, its base AP
 * cost, UI flags, and a list of stat modifiers. The nested modifier classes each carry one kind of
 * adjustment, and most expose an Apply that adds a constant to a running value. APCost folds only
 * the APModifier entries over costAP. ResetModifiers empties the list and reseeds it with the
 * owner's last played card, so an owner must be set before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.HeistEvents.Combat.Players;
using CALRIVAN.Generics;
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
	public class CardInstanceStats: Model
	{
		public string deckId;
		public ICardsPlayerControl owner;
		public bool playersCard;
		public int cardUsage;
		public int upgradeLimit;
		public string[] upgradeIds;

		public ICardsControl.CardTarget currentTarget;

		public CardType type;
		public string cardClass;

		public int color;
		public int costAP = 1;
		
		public bool skipGameOverCheck;

		public bool visibleFront;
		public bool interactable;
		public bool discardable;
		public bool userActivable;
		public bool activable;
		public bool activated;
		public bool userSelectable;
		
		public bool displayTooltip;

		public bool docked;
		public bool selected;

		/// <summary>
		/// Modifiers are applied in insertion order, and AddModifier does not check for duplicates,
		/// so adding one twice applies it twice.
		/// </summary>
		private List<CardStatsModifier> modifiers = new List<CardStatsModifier>();

		/// <summary>
		/// For example, costAP 1 with a ConstantAPModifier of AP -2 gives -1, which Math.Max clamps
		/// to 0, so the cost is never negative.
		/// </summary>
		public int APCost()
		{
			var ap = costAP;

			// GainAPModifier derives from CardStatsModifier rather than APModifier, so OfType
			// skips it and it never affects this cost.
			foreach (var modifier in modifiers.OfType<APModifier>())
			{
				ap = modifier.Apply(ap);
			}

			return Math.Max(0, ap);
		}

		/// <summary>
		/// Returns the live list rather than a copy, so changes made by callers also change what
		/// APCost and ModifiersOfType see.
		/// </summary>
		public List<CardStatsModifier> Modifiers()
		{
			return modifiers;
		}

		public void AddModifier(CardStatsModifier modifier)
		{
			modifiers.Add(modifier);
		}

		public List<T> ModifiersOfType<T>() where T : CardStatsModifier
		{
			return modifiers.OfType<T>().ToList();
		}

		public void ResetModifiers(CardsBaseState baseState)
		{
			modifiers.Clear();
			// owner.LastPlayedCard() is called unconditionally, so a null owner throws
			// NullReferenceException here.
			modifiers.Add(new LastPlayedCard { card = owner.LastPlayedCard() });
		}
		
		/// <summary>
		/// upgradeIds must be non-null, since Length is read before upgradeLimit is checked. A card
		/// counts as upgradeable only with at least one upgrade id and a positive limit.
		/// </summary>
		public bool Upgradeable()
		{
			return upgradeIds.Length > 0 && upgradeLimit > 0;
		}
		
		public override string ToString()
		{
			return $"CardInstanceStats: type {type} color {color} costAP {costAP} cardUsage {cardUsage} upgradeLimit {upgradeLimit} upgradeIds {String.Join(",", upgradeIds)} activable {activable} activated {activated}";
		}

		public class CardStatsModifier
		{
			public string id = "";
			public List<CardInstanceControl> cards = new List<CardInstanceControl>();
			public bool Ability;
			public bool Persistent;
		}

		public class APModifier: CardStatsModifier
		{
			/// <summary>
			/// Base behaviour returns the AP unchanged, so a plain APModifier in the list has no
			/// effect on the cost.
			/// </summary>
			public virtual int Apply(int currentAP)
			{
				return currentAP;
			}
		}

		public class ConstantAPModifier : APModifier
		{
			public int AP;
			public override int Apply(int currentAP)
			{
				return currentAP + AP;
			}
		}

		public class GainAPModifier : CardStatsModifier
		{
			public int points;
			public int Apply(int currentAP)
			{
				return currentAP + points;
			}
		}

		public class DamageModifier : CardStatsModifier
		{
			/// <summary>
			/// attacker, target and baseDamage are passed so that subclasses can scale by them;
			/// this base version and the constant subclass ignore them.
			/// </summary>
			public virtual int Apply(CombatPlayerControl attacker, CombatPlayerControl target, int baseDamage, int currentDamage)
			{
				return currentDamage;
			}
		}
		
		public class ConstantDamageModifier : DamageModifier
		{
			public int damage;
			public override int Apply(CombatPlayerControl attacker, CombatPlayerControl target, int baseDamage, int currentDamage)
			{
				return currentDamage + damage;
			}
		}

		public class ShieldModifier : CardStatsModifier
		{
			public virtual int Apply(int baseShield, int currentShield)
			{
				return currentShield;
			}
		}

		public class ConstantShieldModifier : ShieldModifier
		{
			public int shield;
			public override int Apply(int baseShield, int currentShield)
			{
				return currentShield + shield;
			}
		}

		/// <summary>
		/// TEffect is not used in the body; it only distinguishes modifiers for different effect
		/// kinds when looked up by type.
		/// </summary>
		public class ConstantEffectModifier<TEffect>: CardStatsModifier where TEffect : PlayerStatsModel.EffectDefinition
		{
			public int points;
			public int Apply(int currentPoints)
			{
				return currentPoints + points;
			}
		}

		public class HealModifier : CardStatsModifier
		{
			public virtual int Apply(int currentPoints)
			{
				return currentPoints;
			}
		}

		public class ConstantHealModifier : HealModifier
		{
			public int points;
			public override int Apply(int currentPoints)
			{
				return currentPoints + points;
			}
		}

		public class HasteModifier : CardStatsModifier
		{
			public virtual int Apply(int currentPoints)
			{
				return currentPoints;
			}
		}

		public class ConstantHasteModifier : HasteModifier
		{
			public int points;
			public override int Apply(int currentPoints)
			{
				return currentPoints + points;
			}
		}

		public class DrawModifier : CardStatsModifier
		{
			public virtual int Apply(int currentPoints)
			{
				return currentPoints;
			}
		}

		public class ConstantDrawModifier : DrawModifier
		{
			public int points;
			public override int Apply(int currentPoints)
			{
				return currentPoints + points;
			}
		}
		
		/// <summary>
		/// Unlike the other modifiers, this one returns a bool per card and state instead of
		/// adjusting a number.
		/// </summary>
		public abstract class CostModifier : CardStatsModifier
		{
			public abstract bool Apply(CardsBaseState baseState, CardInstanceControl card);
		}

		public class LastPlayedCard : CardStatsModifier
		{
			public CardInstanceControl card;
		}
		
		public class CardsSelectorModifier : CardStatsModifier
		{
		}
		
		public class CombatPlayersModifier : CardStatsModifier
		{
			public List<CombatPlayerControl> players = new List<CombatPlayerControl>();
		}
		
		public class HPCostModifier : CardStatsModifier
		{
			public int points;
		}

		public class TargetKilled : CardStatsModifier
		{
			public CombatPlayerControl target;
		}

		public class RandomNumberModifier : CardStatsModifier
		{
			public int number;
		}
		
		/// <summary>
		/// Values are explicit and not in numeric order, so reordering members does not change
		/// them; Any is short.MaxValue. The view indexes its icon sprites by this value.
		/// </summary>
		[Serializable]
		public enum CardType : short
		{
			None = 0, Gun = 1, Ammo = 2,

			Action  = 6,
			TypeA   = 3,
			TypeB   = 4,
			TypeC   = 5,

			Attack	= 10,
			Utility	= 11,
			Special	= 12,
			
			Virus 	= 107,
			
			Any = 32767,
		}

		public abstract class CardStatsEffect
		{
			public string id;
		}
	}
}
