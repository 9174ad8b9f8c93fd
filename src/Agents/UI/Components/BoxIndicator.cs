/*
 * Shows one of two assigned sprites on the sibling Image, chosen by a two-value state. SetState
 * fetches the Image again before assigning, so it works even when called before Awake has run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.UI.Components
{
    [RequireComponent(typeof(Image))]
    public class BoxIndicator : MonoBehaviour
    {
        public enum State
        {
            Empty,
            Full
        }
        
        private State _state;

        public Sprite empty;
        public Sprite full;

        private Image _image;

        private void Awake()
        {
            _image = GetComponent<Image>();
        }

        public void SetState(State newState)
        {
            _state = newState;
            _image = GetComponent<Image>();
            switch (newState)
            {
                case State.Empty:
                    _image.sprite = empty;
                    break;
                case State.Full:
                    _image.sprite = full;
                    break;
                default:
                    // Only a value outside the enum, such as a cast integer, reaches here; it
                    // throws and leaves the sprite unchanged.
                    throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
            }
        }
    }
}
