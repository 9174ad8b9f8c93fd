// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Image and RectMask2D keep their colour, sprite, fill, clip rect and clippables; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public interface IClippable { }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic, IClippable
    {
        [NonSerialized] private Rect _clipRect;
        [NonSerialized] private bool _clipping;

        public virtual void SetClipRect(Rect clipRect, bool validRect)
        {
            _clipRect = clipRect;
            _clipping = validRect;
        }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }

    public class RectMask2D : MonoBehaviour
    {
        [NonSerialized] private readonly HashSet<IClippable> _clippables = new HashSet<IClippable>();

        /// <summary>
        /// This stub just stores the clippable, even null; Unity's RectMask2D ignores null and
        /// marks its clip rects for recalculation.
        /// </summary>
        public void AddClippable(IClippable clippable) => _clippables.Add(clippable);

        public void RemoveClippable(IClippable clippable) => _clippables.Remove(clippable);
    }
}
