/*
 * Holds a combatant's stats: health, shield, action points, life state and status effects. Each
 * property setter logs the old and new value and raises InvokeStatsChange so listeners can redraw.
 */
using Agents.Common;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Agents.HeistEvents.Combat.Players
{
    public class CombatPlayerStats : PlayerStatsModel
    {
        public string characterId;
        [SerializeField] int hp;
        [SerializeField] int maxHp;
        [SerializeField] int ap;
        [SerializeField] int maxAP;
        public string characterClassName;


        [SerializeField] private int currentShield;

        public Logic.Characters.AbstractCharacter characterClass;

        public int HP { get => hp; set { int old = hp; hp = value; Debug.Log($"Player stats change / {nickName} / HP / {old} -> {hp}"); InvokeStatsChange(); } }
        public int MaxHP { get => maxHp; set { int old = maxHp; maxHp = value; Debug.Log($"Player stats change / {nickName} / HP / {old} -> {maxHp}"); InvokeStatsChange(); } }
        /// <summary>
        /// AP is floored at zero, so setting -2 stores 0; the other setters store the value
        /// unchanged.
        /// </summary>
        public int AP { get => ap; set { int old = ap; ap = Mathf.Max(value, 0); Debug.Log($"Player stats change / {nickName} / AP / {old} -> {ap}"); InvokeStatsChange(); } }
        public int MaxAP { get => maxAP; set { int old = maxAP; maxAP = value; Debug.Log($"Player stats change / {nickName} / MaxAP / {old} -> {maxAP}"); InvokeStatsChange(); } }
        public bool Alive { get => alive; set { bool old = alive; alive = value; Debug.Log($"Player stats change / {nickName} / Alive / {old} -> {alive}"); InvokeStatsChange(); } }
        public int Shield { get => currentShield; set { int old = currentShield; currentShield = value; Debug.Log($"Player stats change / {nickName} / Shield / {old} -> {currentShield}"); InvokeStatsChange(); } }

        /// <summary>
        /// Writes the backing fields directly, so one change notification covers the whole death
        /// instead of one per property.
        /// </summary>
        public void SetAsDead()
        {
            hovered = false;
            interactable = false;
            selected = false;
            
            alive = false;
            hp = 0;
            ap = 0;

            InvokeStatsChange();
        }

        public void AddEffect(EffectDefinition effectDefinition)
        {
            Debug.Log($"Player stats change / {nickName} / Add Effect / {effectDefinition.GetType()} - {effectDefinition.points} - {effectDefinition.turns}");
            effects.Add(effectDefinition);
            InvokeStatsChange();
        }
        public void RemoveEffect(EffectDefinition effectDefinition)
        {
            Debug.Log($"Player stats change / {nickName} / Remove Effect / {effectDefinition.GetType()} - {effectDefinition.points} - {effectDefinition.turns}");
            effects.Remove(effectDefinition);
            InvokeStatsChange();
        }
        /// <summary>
        /// Returns the first effect of type T in list order, or null when none is present, which
        /// the HUD uses to tell whether an effect shows.
        /// </summary>
        public T CurrentEffect<T>() where T : EffectDefinition
        {
            return effects.OfType<T>().FirstOrDefault();
        }
        
    }
}
