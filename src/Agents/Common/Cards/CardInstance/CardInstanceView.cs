/*
 * Draws a single card in the UI and forwards selection and submit input to its control. Start sets
 * the title, AP text, description, type icon and tooltip keyword rows once. Update rescales the
 * tooltip against the card's world scale each frame and refreshes the upgrade progress bar. Other
 * methods let callers set visibility, alpha, glow animator triggers, canvas sort order, docking
 * data, sizes and the three ownership indicators. Every stat it shows is read from
 * Control.ObtainStats(), so a change to the stats shows only after a refresh call.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Agents.HeistEvents.Combat.Players;
using TMPro;
using UnityEngine.EventSystems;
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Queue.CardItems.Combat.Basic;

namespace Agents.Common.Cards.CardInstance
{
	public class CardInstanceView : View<CardInstanceControl>, IPointerDownHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
	{
		/// <summary>
		/// Starts at 1. Each name is lower-cased to form translation keys, so Haste becomes
		/// cards.keywords.haste.title.
		/// </summary>
		public enum CardKeyword 
		{
			Haste = 1,
			Injury,
			Stealth,
			Poison,
			Stun,
			Payback,
			Remove,
			Combo,
			Shield,
			OnEquip,
			Rearm,
			Gun,
			Ammo,
			Marked,
			Burn,
			Bleed,
			Slow,
			Virus,
		}
		
		public static readonly int BaseCardZOrder = 1000;
		/// <summary>
		/// SmallCardWidth over CardPixelWidth gives the scale used by SetSizeSmall.
		/// </summary>
		public static readonly int CardPixelWidth = 444;
		public static readonly int SmallCardWidth = 235;
		public static readonly int DockedOffsetPixels = 10;
		
		public Transform activationLinePoint;
		public CardInstanceSelectable selectable;
		
		public Canvas canvas;
		
		public RectTransform dockFill;

		public RectTransform viewHolder;
		public float targetWidth;
		public float initialWidth;

		protected Tuple<Coroutine, Animation.Callback> _currentAnimationCoroutine;
		private System.Collections.IEnumerator _currentAnimationItem;

		public TextMeshProUGUI apCostTMP;
		public Agents.UI.Components.Translate titleTranslate;
		public Agents.UI.Components.Translate descriptionTranslate;
		
		public Image typeImg;
		public ScriptableObjects.CardTypeIcons icons;
		
		public bool visible;
		public CanvasGroup frontSide;
		public CanvasGroup backSide;
		
		public enum OwnershipState
		{
			Blank,
			Empty,
			Full,
		}

		public enum GlowColor 
		{
			None = 1, 
			Yellow,
			Cyan,
			Black,
			Green,
			Red
		}

		[SerializeField]
		protected Vector3 _dockedPosition;
		[SerializeField]
		protected Vector3 _dockedScale;

		protected Transform _selectedTransform;

		public CanvasGroup glow;
		public GlowColor currentGlowColor = GlowColor.None;

		protected bool _dockedOffset;

		[SerializeField]
		public Vector3 viewHolderHoverPosition;

		public enum Side {
			Front = 1,
			Back = 2,
		}

		public VisualMockup.TooltipControl tooltipControl;
		public Transform tooltipTransform;
		public Transform tooltipKeywordsTransform;
		public GameObject tooltipClassTypeGO;
		public Agents.UI.Components.Nameplate tooltipCardClass;
		public Agents.UI.Components.Nameplate tooltipCardType;
		public GameObject keywordPrefab;
		public CardKeyword[] keywords;
		
		private void Start()
		{
			var stats = Control.ObtainStats();
			titleTranslate.SetTextId("cards.instances."+Control.cardId+".title");
			ProcessAP();
			ProcessDescription();
			
			// A type of None hides the icon; any other value indexes icons.sprites directly, so
			// every used CardType needs an entry there.
			if(stats.type == 0)
				typeImg.sprite = null;
			else
				typeImg.sprite = icons.sprites[stats.type];
			
			if(typeImg.sprite == null)
				typeImg.gameObject.SetActive(false);
			
			foreach (var k in keywords)
			{
				// One tooltip row is created per keyword. Each row needs children named Title and
				// Description, each with a Translate component.
				var go = Instantiate(keywordPrefab, tooltipKeywordsTransform);
				var key = k.ToString().ToLower();
				go.transform.Find("Title").GetComponent<Agents.UI.Components.Translate>().SetTextId("cards.keywords."+key+".title");
				go.transform.Find("Description").GetComponent<Agents.UI.Components.Translate>().SetTextId("cards.keywords."+key+".description");
				
				// The description is rebuilt at once so that the row's height is correct before
				// the whole keyword list is rebuilt below.
				UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(go.transform.Find("Description") as RectTransform);
			}

			if (tooltipCardType.gameObject.activeSelf)
			{
				UpdateCardTypeText();
			}
			UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(tooltipKeywordsTransform as RectTransform);
		}

		private void Update()
		{
			// deal with potential zero or negative resizing
			if (viewHolder.transform.lossyScale.x > 0)
			{
				// The scale is inversely proportional to the holder's world scale; for example, a
				// lossy x of 0.5 gives 1/54/0.5, about 0.037, twice the value at scale 1.
				var ratio = 1f / 54f / viewHolder.transform.lossyScale.x;
				var newScale = new Vector3(ratio, ratio, 1);

				tooltipTransform.localScale = newScale;
			}
			
			UpdateProgressbar();
		}
		
		/// <summary>
		/// Any argument left out resets that direction to null, so each call replaces all four
		/// navigation links.
		/// </summary>
		public void UpdateNavigation(Selectable left = null, Selectable right = null, Selectable up = null, Selectable down = null)
		{
			selectable.leftSelectable = left;
			selectable.rightSelectable = right;
			selectable.upSelectable = up;
			selectable.downSelectable = down;
		}
		
		public GameObject upgradeParent;
		public RectTransform upgradeProgress;
		public GameObject upgradeParentTooltip;
		public TextMeshProUGUI upgradeProgressTooltip;
		
		/// <summary>
		/// Runs every frame from Update, so usage changes show without an explicit refresh.
		/// </summary>
		private void UpdateProgressbar()
		{
			var stats = Control.ObtainStats();
			
			var hasProgressbar = stats.Upgradeable();
			
			upgradeParent.SetActive(hasProgressbar);
			upgradeParentTooltip.SetActive(hasProgressbar);
			
			if (!hasProgressbar)
			{
				return;
			}
			
			// Upgradeable guarantees upgradeLimit > 0, so this cannot divide by zero. For example,
			// usage 5 with limit 4 gives 1.25, clamped to a full bar, with the text showing 4/4.
			var progress = Math.Min(1.0f, (float)stats.cardUsage / stats.upgradeLimit);
			
			// The bar's fill width is its right anchor, taken as a fraction of the parent's width.
			upgradeProgress.anchorMax = new Vector2(progress, upgradeProgress.anchorMax.y);
			upgradeProgressTooltip.text = $"{Math.Min(stats.cardUsage, stats.upgradeLimit)}/{stats.upgradeLimit}";
		}
		
		/// <summary>
		/// The back side is always hidden here, and the glow is shown only when the card is
		/// visible.
		/// </summary>
		public void UpdateView()
		{
			ProcessAP();
			ProcessDescription();

			SetSideVisibility(Side.Front, visible);
			SetSideVisibility(Side.Back, false);
			glow.gameObject.SetActive(visible);
		}

		/// <summary>
		/// Sets both alpha and active state, so a hidden side is fully transparent and also
		/// inactive.
		/// </summary>
		private void SetSideVisibility(Side side, bool sideVisible)
		{
			SetSideAlpha(side, sideVisible ? 1 : 0);	
			
			switch (side)
			{
				case Side.Front:
					{
						frontSide.gameObject.SetActive(sideVisible);
					}
					break;
			
				case Side.Back:
					{
						backSide.gameObject.SetActive(sideVisible);
					}
					break;
			};
		}

		public void ResetCard()
		{
			targetWidth = initialWidth;
			transform.position = Vector3.zero;
			viewHolder.transform.localPosition = Vector2.zero;
			// Resets alpha on both sides but does not reactivate a side that SetSideVisibility
			// turned off.
			SetBothSidesAlpha(1f);
			SetGlowColor(GlowColor.None);
		}

		public Vector3 DockedPosition()
		{
			return _dockedPosition;
		}

		public Vector3 DockedScale()
		{
			return _dockedScale;
		}

		public Transform SelectedTransform()
		{
			return _selectedTransform;
		}

		/// <summary>
		/// dockFill is moved at once, while the docked and hover positions are only stored for
		/// later use.
		/// </summary>
		public void SetDockedPosition(Vector3 dockFillPosition, Vector3 position, Vector3 hoverPosition, bool offset)
		{
			_dockedPosition = position;
			_dockedOffset = offset;
			viewHolderHoverPosition = hoverPosition;

			dockFill.position = dockFillPosition;
		}

		public void SetSelectedPosition(Transform transform)
		{
			_selectedTransform = transform;
		}

		public void SetDockedScale(Vector3 scale)
		{
			_dockedScale = scale;
		}
		
		/// <summary>
		/// Changes only the front's alpha, as the black-market slot does to dim owned-out cards.
		/// </summary>
		public void SetFrontAlpha(float alpha)
		{
			frontSide.alpha = alpha;
		}
		
		public void SetBothSidesAlpha(float alpha)
		{
			SetSideAlpha(Side.Front, alpha);
			SetSideAlpha(Side.Back, alpha);
		}

		public void SetSideAlpha(Side side, float alpha)
		{
			switch (side)
			{
				case Side.Front:
					frontSide.alpha = alpha;
					break;
			
				case Side.Back:
					backSide.alpha = alpha;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(side), side, null);
			};
		}

		public void SetGlowColor(GlowColor glowColor)
		{
			// The color is stored even when the animator is inactive and returns early, so
			// currentGlowColor may not match what is shown.
			UnityEngine.Debug.Log($"set glow #{Control.name} #{glowColor}");
				
			currentGlowColor = glowColor;
			
			if (!glowAnimator.gameObject.activeSelf)
				return;
			
			// Every parameter is cleared first so that a trigger still pending from an earlier
			// call cannot fire together with the new color.
			foreach (var parameter in glowAnimator.parameters)
			{
				glowAnimator.ResetTrigger(parameter.name);
			}

			switch (glowColor)
			{
				case GlowColor.None:
					glowAnimator.SetTrigger("None");
					break;
				
				case GlowColor.Yellow:
					glowAnimator.SetTrigger("Yellow");
					break;
				
				case GlowColor.Cyan:
					glowAnimator.SetTrigger("Cyan");
					break;
				
				case GlowColor.Black:
					glowAnimator.SetTrigger("Black");
					break;
				
				case GlowColor.Green:
					glowAnimator.SetTrigger("Green");
					break;
				
				case GlowColor.Red:
					glowAnimator.SetTrigger("Red");
					break;
				
				default:
					throw new ArgumentOutOfRangeException(nameof(glowColor), glowColor, null);
			}
		}

		public void TriggerGlowActivation(bool state)
		{
			// Unlike SetGlowColor, this does not clear pending triggers, and it does not check
			// whether the animator is active.
			glowAnimator.SetTrigger(state ? "Activated" : "Deactivated");
		}

		public void SetSortLayer(string layerName)
		{
			canvas.overrideSorting = true;
			canvas.sortingLayerName = layerName;
		}

		public void SetSortOrder(int order)
		{
			canvas.overrideSorting = true;
			// For example, order 3 gives a sorting order of 1003, keeping cards above canvases
			// that use small orders.
			canvas.sortingOrder = BaseCardZOrder + order;
		}
		
		private void ProcessAP()
		{
			// An X-cost card shows "X" instead of the value computed by APCost.
			apCostTMP.text = apCostX ? "X" : Control.ObtainStats().APCost().ToString();
		}
		
		private void ProcessDescription()
		{
			var stats = Control.ObtainStats();

			// Only the first DealDamage in the card's queue is used, and no target is passed. If
			// there is none, modDamage keeps whatever value it had before.
			var dealDamage = Control.Queue().OfType<DealDamage>().FirstOrDefault();
			
			if (dealDamage != null)
			{
				var modDamage = Control.CalculateHitDamage(dealDamage.Damage(), stats.owner as CombatPlayerControl, null, stats.ModifiersOfType<CardInstanceStats.DamageModifier>());
				descriptionTranslate.variables["modDamage"] = modDamage.ToString();
			}
		
			// Set after the variable, so the description uses the current modDamage value.
			descriptionTranslate.SetTextId("cards.instances."+Control.cardId+".description");
		}

		public void Visibility(bool state)
		{
			visible = state;
			// When shown, both sides take the front's current alpha, so a dimmed front also dims
			// the back; when hidden, both are set to 0.
			SetBothSidesAlpha(visible ? frontSide.alpha : 0f);
		}

		public void SetSizeNone()
		{
			SetViewHolderScale(Vector3.zero);
		}
		
		public void SetSizeSmall()
		{
			// 235/444 is about 0.53 on x and y, with z kept at 1.
			var scale = (float)SmallCardWidth / CardPixelWidth;
			SetViewHolderScale(new Vector3(scale, scale, 1));
		}

		public void SetSizeNormal()
		{
			SetViewHolderScale(Vector3.one);
		}

		public void ToggleTooltip(bool visible)
		{
			ToggleTooltip(visible, true);
		}

		public void ToggleTooltip(bool visible, bool instant)
		{
			// When tooltip is false, the tooltip is always hidden, whatever is requested.
			if (!tooltip)
				visible = false;
			
			visibleTooltip = visible;
			tooltipControl.OnHover(visible, instant);
		}

		private void UpdateCardTypeText()
		{
			var stats = Control.ObtainStats();
			
			// A class nameplate is shown only for a non-empty class, and a type nameplate only if
			// the type has a translation. The shared container stays on when there is a class or
			// when the type lacks a translation.
			var clazz = stats.cardClass != null && stats.cardClass.Length > 0;
			// The lookup key comes from Control.Model.type, while the text id below uses
			// stats.type, so the two sources must agree.
			var type = I18n.translation.cards.types.ContainsKey(Control.Model.type.ToString());
			
			tooltipClassTypeGO.SetActive(clazz || !type);

			tooltipCardClass.gameObject.SetActive(clazz);
			if (clazz)
			{
				tooltipCardClass.SetTextId("cards.classes."+stats.cardClass);
			}

			tooltipCardType.gameObject.SetActive(type);
			if (type)
			{
				tooltipCardType.SetTextId("cards.types."+stats.type);
			}
		}

		public void OnSelect(BaseEventData eventData)
		{
			// The flag is set before the control is notified, so the control sees the new
			// selection state.
			Control.ObtainStats().selected = true;
			Control.OnSelectionChanged(true, eventData);
		}

		public void OnDeselect(BaseEventData eventData)
		{
			Control.ObtainStats().selected = false;
			Control.OnSelectionChanged(false, eventData);
		}

		public void OnSubmit(BaseEventData eventData)
		{
			Control.OnSubmit(eventData);
		}
		
		public void OnPointerDown(PointerEventData eventData)
		{
			// Only a left click submits; right and middle presses are ignored.
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				Control.OnSubmit(eventData);
			}
		}
		public bool apCostX;
		public GameObject controlsGameObject;
		public bool tooltip;
		public bool visibleTooltip;
		
		public GameObject tooltipOwnership;
		public Image tooltipOwnershipIndicator1;
		public Image tooltipOwnershipIndicator2;
		public Image tooltipOwnershipIndicator3;
		public TMP_Text tooltipNumeric;
		
		public GameObject tooltipControls;
		
		public Animator glowAnimator;
		
		public Sprite ownershipIndicatorUnavailable;
		public Sprite ownershipIndicatorAvailable;
		public Sprite ownershipIndicatorUsed;

		
		public void SetOwnership(string numeric)
		{
			tooltipNumeric.text = numeric;
			tooltipOwnership.SetActive(true);
		}
		
		/// <summary>
		/// Only indices 0 to 2 exist; any other index throws. Blank, Empty and Full map to the
		/// unavailable, available and used sprites.
		/// </summary>
		public void SetOwnershipIndicator(int index, OwnershipState state)
		{
			Image image;
			switch (index)
			{
				case 0:
					image = tooltipOwnershipIndicator1;
					break;
				case 1:
					image = tooltipOwnershipIndicator2;
					break;
				case 2:
					image = tooltipOwnershipIndicator3;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(index), index, null);
			}

			Sprite sprite;
			
			switch (state)
			{
				case OwnershipState.Blank:
					sprite = ownershipIndicatorUnavailable;
					break;
				case OwnershipState.Empty:
					sprite = ownershipIndicatorAvailable;
					break;
				case OwnershipState.Full:
					sprite = ownershipIndicatorUsed;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(state), state, null);
			}

			image.sprite = sprite;
		}

		public void ScrollRectParent(RectTransform viewport)
		{
			// Clips the tooltip to the scroll viewport and keeps its position within the
			// viewport's bounds.
			tooltipControl.ClipRectToTarget.Target = viewport;
			tooltipControl.ClipRectToTarget.enabled = true;
			tooltipControl.recalculatePosition = true;
			tooltipControl.outerBounds = viewport.transform as RectTransform;
		}

		public void SetScale(Vector3 scale)
		{
			transform.localScale = scale;
		}

		public void SetViewHolderScale(Vector3 scale)
		{
			viewHolder.localScale = scale;
			// dockFill is scaled with the holder so that the dock area keeps the card's size,
			// including zero in SetSizeNone.
			dockFill.localScale = scale;
		}
	}
}
