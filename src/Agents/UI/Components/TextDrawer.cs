/*
 * Typewriter effect for translated text. DrawText looks up the text, sizes the rect to its final
 * height and starts a coroutine that reveals characters in proportion to elapsed time, over text
 * length × speed seconds. While drawing, Submit or Click skips straight to the end.
 * DrawingFinished shows the full text, raises textDrawingFinished, clears the coroutine handle and
 * removes the input handlers; OnPause removes them as well. DoTranslate reloads the text and
 * writes it directly only when no drawing is running.
 */
using System.Collections;
using CALRIVAN.Generics;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Agents.UI.Components
{
    public class TextDrawer : Control
    {
        public float speed;

        public UnityEvent textDrawingFinished;

        public ScrollRect scrollView;

        private Coroutine _textTypeCoroutine;

        private TextMeshProUGUI _textTMP;

        private string _textId;

        private string _text;

        public override void Awake()
        {
            base.Awake();
            _textTMP = GetComponent<TextMeshProUGUI>();
        }
        
        public override void OnPause()
        {
            base.OnPause();
            InputActions().FindAction("UI/Submit").performed -= OnSubmit;
            InputActions().FindAction("UI/Click").performed -= OnSubmit;
        }

        private void OnSubmit(InputAction.CallbackContext callbackContext)
        {
            callbackContext.action.Reset();
            lock (this)
            {
                // The handle is set only while drawing, so a press after the text has finished
                // does nothing.
                if (_textTypeCoroutine != null)
                {
                    StopCoroutine(_textTypeCoroutine);
                    DrawingFinished();
                }
            }
        }
        public void DrawText(string textId)
        {
            base.Awake();
            InputActions().FindAction("UI/Submit").performed += OnSubmit;
            InputActions().FindAction("UI/Click").performed += OnSubmit;
            _textId = textId;
            _text = CALRIVAN.I18n.translation.ById(textId);
            lock (this)
            {
                _textTypeCoroutine = StartCoroutine(TextType());
            }

            //Resize text box
            var preferredSize = _textTMP.GetPreferredValues(_text, _textTMP.rectTransform.rect.width, 0);
            // The width is kept and the height is set to the full text's preferred height at that
            // width, so the box has its final size from the first frame.
            var textSize = _textTMP.rectTransform.sizeDelta;
            _textTMP.rectTransform.sizeDelta = new Vector2(textSize.x, preferredSize.y);
        }

        public IEnumerator TextType()
        {
            // Timing
            float duration = _text.Length * speed;
            // For example, 40 characters at speed 0.05 last 2 seconds; at 0.5 seconds progress is
            // 0.25, so 10 characters show.
            float timer = 0;
            while (timer <= duration)
            {
                float progress = timer / duration;
                // Typing
                lock (this)
                {
                    var textLength = (int)(_text.Length * progress);
                    _textTMP.text = _text.Substring(0, textLength);
                }

                // Timing
                yield return null;
                // The timer advances after the yield, so the first frame shows no characters.
                timer += Time.deltaTime;
                // Auto scroll
                if (scrollView != null)
                {
                    // A value of 0 pins the scroll view to the bottom each frame, so the newest
                    // line stays in view.
                    scrollView.verticalNormalizedPosition = 0;
                }
            }

            DrawingFinished();
        }

        private void DrawingFinished()
        {
            lock (this)
            {
                // End of typing
                _textTMP.text = _text;
                textDrawingFinished.Invoke();
                // Clearing the handle marks the drawer as idle for OnSubmit and DoTranslate.
                _textTypeCoroutine = null;
            }
            InputActions().FindAction("UI/Submit").performed -= OnSubmit;
            InputActions().FindAction("UI/Click").performed -= OnSubmit;
        }

        public void DoTranslate()
        {
            _text = CALRIVAN.I18n.translation.ById(_textId);
            lock (this)
            {
                if (_textTypeCoroutine is null)
                {
                    // Mid-drawing, the coroutine reads the new _text on its next frame instead.
                    _textTMP.text = _text;
                }
            }
        }
    }
}
