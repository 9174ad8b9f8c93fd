/*
 * Sets one indicator image to the none, empty or full sprite.
 */
using System;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoNia.Agents.Common
{
    public class IndicatorsControl : Control
    {
        public enum IndicatorState
        {
            None,
            Empty,
            Full
        }

        public Sprite none;
        public Sprite empty;
        public Sprite full;

        public Image[] indicators;

        /// <summary>
        /// The index must lie within indicators or the array access throws. An undefined state
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetIndicator(int index, IndicatorState state)
        {
            indicators[index].sprite = state switch
            {
                IndicatorState.None => none,
                IndicatorState.Empty => empty,
                IndicatorState.Full => full,
                _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
            };
        }
    }
}
