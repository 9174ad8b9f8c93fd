/*
 * A tooltip that is shown and hidden either through its animator or instantly through CanvasGroup
 * alpha, with its title and body text set from translation ids. While it is hovered and
 * recalculatePosition is on, Update checks whether its size or its parent's position has changed.
 * If so, it flips the tooltip to the parent's left side when it would run past the right edge of
 * outerBounds, and back to the right side once it fits.
 */
using Agents.UI.Components;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.Serialization;

namespace VisualMockup
{
    public class TooltipControl : Control
    {
        public Animator TooltipAnimator;
        [FormerlySerializedAs("TitleTranslate")]
        public Translate titleTranslate;
        public Translate bodyTranslate;
        public string TitleTemplate;
        [FormerlySerializedAs("offset")]
        public float offsetX = 30;
        /// <summary>
        /// The right-edge limit for the fit test. If left unassigned, Init fills it from the root
        /// ScreenControl's UI.
        /// </summary>
        public RectTransform outerBounds;
        public ClipRectToTarget ClipRectToTarget;
        /// <summary>
        /// The last own size and parent position seen, so the fit test runs only after one of them
        /// changes.
        /// </summary>
        private Vector3 _lastPosition = Vector2.zero;
        private Vector2 _lastSize = Vector2.zero;
        
        public string titleTranslationId;
        public string bodyTranslationId;
        public bool recalculatePosition;
        
        protected override void Init()
        {   
            base.Init();
            var root = transform.root;
            if (root != null && outerBounds == null)
            {
                outerBounds = root.gameObject.GetComponent<ScreenControl>().UI.transform as RectTransform;
            }

            DoTranslate();
        }

        private bool _hovered = false;
        private bool _flippedX = false;
        private bool _flippedY = false;

        public void OnHover(bool hover) => OnHover(hover, false);

        /// <summary>
        /// In instant mode the Animator is disabled and alpha is set directly to 1 or 0; otherwise
        /// the Animator is re-enabled and its Hovered bool drives the change.
        /// </summary>
        public void OnHover(bool hover, bool instant)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                // Override sorting with order 10000 draws this canvas above canvases with a lower
                // order.
                canvas.overrideSorting = true;
                canvas.sortingOrder = 10000;
            }

            _hovered = hover;
            
            TooltipAnimator.enabled = !instant;
            
            if (instant)
            {
                GetComponent<CanvasGroup>().alpha = hover ? 1 : 0;
            }
            else
            {
                TooltipAnimator.SetBool("Hovered", hover);
            }
        }
        
        private void OnEnable()
        {
            DoTranslate();
        }
        
        private void Start()
        {
            DoTranslate();
        }
    
        public void Update()
        {
            RecalculatePosition();
        }

        /// <summary>
        /// Example: the parent's top-right x is 900, the tooltip is 300 wide and the bounds' right
        /// x is 1100; 900 + 300 &gt; 1100, so it flips left. The test always uses the parent's
        /// right edge, so a flipped tooltip moves back right once that side has room.
        /// </summary>
        void RecalculatePosition()
        {
            if (recalculatePosition == false) return;
            if (_hovered == false) return;
            
            // check if deltaSize or position has changed
            var changed = false;
            
            if (_lastSize != (transform as RectTransform).sizeDelta)
            {
                changed = true;
            }
            
            if (_lastPosition != transform.parent.position)
            {
                changed = true;
            }
                
            if (changed == false) return;
            
            // do they fit?
            var doesntFit = false;
            var corners = new Vector3[4];
            transform.parent.GetComponent<RectTransform>().GetWorldCorners(corners);
            var sourceTopRight = corners[2];

            corners = new Vector3[4];
            transform.GetComponent<RectTransform>().GetWorldCorners(corners);

            var width = corners[3].x - corners[0].x;

            var outerBoundsCorners = new Vector3[4];

            if (outerBounds == null)
            {
                // Returning before the last values are stored makes the check repeat every frame
                // until outerBounds is set.
                return;
            }
            
            outerBounds.GetWorldCorners(outerBoundsCorners);
            
            doesntFit = sourceTopRight.x + width > outerBoundsCorners[2].x;
            
            var rt = transform as RectTransform;
            // The layout changes only in two cases: overflowing while unflipped, or fitting while
            // flipped.
            if (doesntFit != false || _flippedX != false)
            {
                if (doesntFit == true && _flippedX == false)
                {
                    // sizeDelta is saved before the anchor change and written back after it, so
                    // the width stays the same.
                    var size = rt.sizeDelta;
                
                    rt.pivot = new Vector2(1, rt.pivot.y);
                    rt.anchorMin = new Vector2(0, rt.anchorMin.y);
                    rt.anchorMax = new Vector2(0, rt.anchorMax.y);
                    rt.sizeDelta = size;
                    rt.anchoredPosition = new Vector2(-offsetX, 0);
                
                    _flippedX = true;
                }
                else if (doesntFit == false && _flippedX == true)
                {
                    var size = rt.sizeDelta;
                
                    rt.pivot = new Vector2(0, rt.pivot.y);
                    rt.anchorMin = new Vector2(1, rt.anchorMin.y);
                    rt.anchorMax = new Vector2(1, rt.anchorMax.y);
                    rt.sizeDelta = size;
                    rt.anchoredPosition = new Vector2(offsetX, 0);
                
                    _flippedX = false;
                }
            }

            // Stored after any flip. A flip changes only the pivot, anchors and anchoredPosition,
            // so it does not trigger the next test by itself.
            _lastSize = (transform as RectTransform).sizeDelta;
            _lastPosition = transform.parent.position;
        }
        
        /// <summary>
        /// Each id is applied only when it is non-empty and its Translate component is assigned;
        /// otherwise the current text is left as it is.
        /// </summary>
        public void DoTranslate()
        {
            if (titleTranslationId != null && titleTranslationId.Length > 0 && titleTranslate != null)
            {
                titleTranslate.SetTextId(titleTranslationId);
            }

            if (bodyTranslationId != null && bodyTranslationId.Length > 0 && bodyTranslate != null)
            {
                bodyTranslate.SetTextId(bodyTranslationId);
            }
        }
    }
}
