/*
 * A UI row that shows one character stat, selected by statType, as text. SetRow stores the
 * character state and renders immediately. UpdateIndicators rereads the state each time, so
 * calling it again shows later changes.
 */
using System;
using CALRIVAN.Serialization;
using TMPro;
using UnityEngine;

namespace AlvoNia.Agents.CharacterScreen
{
    public class StatsRowControl : MonoBehaviour
    {
        public enum Type
        {
            Health,
            Shield,
            ActionPoints,
            HandSize,
            DeckSize,
            Memory,
            StackSize
        }

        public Type statType;
        public TMP_Text valueText;

        private CharacterState _characterState;

        public void SetRow(CharacterRecord characterRecord, CharacterState characterState)
        {
            _characterState = characterState;
            UpdateIndicators();
        }

        public void UpdateIndicators()
        {
            // Health renders as current over maximum, for example 7/10; each other stat is a
            // single number. A value outside the enum throws ArgumentOutOfRangeException.
            valueText.text = statType switch
            {
                Type.Health => $"{_characterState.HP}/{_characterState.MaxHP}",
                Type.Shield => _characterState.StartShield.ToString(),
                Type.ActionPoints => _characterState.MaxAP.ToString(),
                Type.HandSize => _characterState.MaxHandSize.ToString(),
                Type.DeckSize => _characterState.DeckSize.ToString(),
                Type.Memory => _characterState.Memory.ToString(),
                Type.StackSize => _characterState.StackSize.ToString(),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
