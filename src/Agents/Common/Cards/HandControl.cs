/*
 * Manages the cards in a hand: it lays docked cards out in a row, draws queued cards one at a time
 * through a coroutine, links navigation between docked cards, spreads the neighbours of a hovered
 * card, and runs the sequence that carries a played card to the activation point. Most state
 * changes (add, remove, select, deselect, activate, draw) end in MoveCardsToDocked, which
 * recomputes the layout through UpdateDockedPositions and animates each eligible docked card to
 * its place. Activation state lives in the _activation fields: InitActivationSequence sets them,
 * Update and ActivationMouseFollow advance them each frame, and CancelActivationSequence clears
 * them, each under a lock on the instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Agents.Common.Cards.CardInstance;
using CALRIVAN.Queue.CardItems.Combat.Targeting;
using Cards;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Agents.Common.Cards
{
    public abstract class HandControl<TScreen, TScreenModel, TModel, TView> : CardControl<TScreen, TScreenModel, TModel, TView>, IHandControl
        where TScreen : CALRIVAN.Generics.ScreenControl, ICardsScreenControl
        where TScreenModel : CardsBaseState
        where TModel : CALRIVAN.Generics.Model
        where TView : HandView
    {
        /// <summary>
        /// Sort order for a hovered or activating card; CardSelected and CardActivated use it so
        /// that card draws above its neighbours.
        /// </summary>
        public static readonly int HoverZIndex = 20;
        public static readonly int ActivatedZIndex = 30;

        public Transform positionTransform;
        public Transform activationCenterTransform;

        public const float CardOverlapPixels = 15.0f;

        /// <summary>
        /// Minimum sideways push for the neighbours of a selected card, indexed by distance minus
        /// one, so distances 1 to 4 use entries 0 to 3. Cards five or more places away get 0 from
        /// the table.
        /// </summary>
        private static readonly double[] CardHoveringOffsets =
        {
            0.6481481481481481,
            0.4629629629629629,
            0.2777777777777778,
            0.09259259259259259
        };

        /// <summary>
        /// Cards waiting to be drawn, each with its completion callback. DrawCard fills it on the
        /// main side and CardDrawControlCoroutine empties it in order. MoveCardsToDocked skips any
        /// card still waiting here, so the card isn't docked before its draw animation.
        /// </summary>
        protected readonly Queue<Tuple<CardInstanceControl, Animation.Callback>> _cardsToDraw =
            new Queue<Tuple<CardInstanceControl, Animation.Callback>>();

        private CardInstanceControl _selectedCard = null;
        public Vector3 activatedCardScale;
        public float hoverVerticalOffset;
        private NavigationKind _navigationKind = NavigationKind.Normal;
        /// <summary>
        /// Non-null while a draw coroutine runs; AnimateDraw checks it so that only one coroutine
        /// empties the queue at a time.
        /// </summary>
        protected Coroutine _drawingCoroutine = null;
        /// <summary>
        /// While this is true, CardDrawControlCoroutine waits before drawing anything.
        /// </summary>
        private bool _reshuffling = false;

        /// <summary>
        /// State of the card currently being played; written under the lock and reset by
        /// CancelActivationSequence.
        /// </summary>
        private ISelectorItem.ActivationMode _activationMode;
        private Vector3 _activationTarget;
        private Animation.Callback _activationCallback;
        /// <summary>
        /// True while the activating card tracks the mouse; Update calls ActivationMouseFollow only
        /// in this state, and MoveCardsToDocked leaves that card alone.
        /// </summary>
        private bool _activationMouseFollow;
        private CardInstanceControl _activationCard;
        private Vector2 _activationLasMousePosition;

        public enum NavigationKind
        {
            Normal,
            Disabled
        }

        int _visibleCounter = 0;

        public override ICardsControl.CardTarget Target()
        {
            return ICardsControl.CardTarget.Hand;
        }

        /// <summary>
        /// The wrapped callback refreshes the card's modifiers and the hand's activable state
        /// before the caller's callback runs, on both sides. On the main side the card is queued
        /// and the draw coroutine is started if idle, so the callback fires when the draw animation
        /// ends. On the other side the card is hidden at the hand position and the callback fires
        /// at once.
        /// </summary>
        public virtual void DrawCard(CardInstanceControl cardToDraw, Animation.Callback callback)
        {
            cardToDraw.transform.SetParent(transform);

            var cardToDrawView = cardToDraw.ObtainView();
            var eventCallback = new Animation.Callback(() =>
            {
                cardToDraw.UpdateModifiers(RootModel);
                UpdateActivable();
                callback?.Invoke();
            });
            cardToDrawView.SetDockedScale(Constants.HandCardBaseScale);
            if (IsMain())
            {
                _cardsToDraw.Enqueue(new Tuple<CardInstanceControl, Animation.Callback>(cardToDraw, eventCallback));
                AnimateDraw();
            }
            else
            {
                cardToDrawView.Visibility(false);
                cardToDraw.transform.position = transform.position;
                eventCallback.Invoke();
            }
        }

        public abstract void UpdateActivable();

        /// <summary>
        /// Clears the UI selection if it is on this card, raises the card above the others, starts
        /// the activation sequence and re-docks the rest. Because MoveCardsToDocked skips a
        /// mouse-following activation card, the played card isn't pulled back into the row.
        /// </summary>
        public virtual void CardActivated(CardInstanceControl card, Animation.Callback callback)
        {
            if (MainControl.CurrentSelectedGameObject() == card.ObtainView().gameObject)
            {
                RootControl.SetSelected(null);
            }

            card.ObtainView().SetSortOrder(HoverZIndex);
            InitActivationSequence(card, callback);

            MoveCardsToDocked(null);
        }

        /// <summary>
        /// Stores the target, callback, card and its activation mode. On the main side with the
        /// Keyboard&amp;Mouse control scheme, the card follows the mouse and the queue isn't
        /// started yet; ActivationMouseFollow starts it once the pointer is high enough. With any
        /// other scheme on the main side, and always on the other side, the queue starts and the
        /// card moves straight to the activation point.
        /// </summary>
        private void InitActivationSequence(CardInstanceControl card, Animation.Callback callback)
        {
            lock (this)
            {
                _activationTarget = activationCenterTransform.position;
                _activationCallback = callback;
                _activationCard = card;
                _activationMode = _activationCard.GetActivationMode();

                _activationCard.ObtainView().ToggleTooltip(false);

                if (IsMain())
                {
                    var isMouse = MainControl.MainPlayerInput().currentControlScheme == "Keyboard&Mouse";
                    if (IsMain() && isMouse)
                    {
                        // MOUSE FOLLOWING && MAIN
                        _activationMouseFollow = true;
                    }
                    else
                    {
                        _activationMouseFollow = false;
                        RootModel.QueueStart();

                        // FINISH
                        _activationCard.ObtainView().TriggerGlowActivation(true);
                        ActivationMoveToTarget();
                    }

                    return;
                }

                // ENEMY
                RootModel.QueueStart();
                ActivationMoveToTarget();
            }
        }

        /// <summary>
        /// Called once per frame from Update while following. A new follow animation starts only
        /// when the pointer has moved since the previous call, so a still mouse starts no new
        /// animations.
        /// </summary>
        private void ActivationMouseFollow()
        {
            lock (this)
            {
                var positionOnScreen = Mouse.current.position.ReadValue();
                var positionTransformed = MainControl.mainCamera.ScreenToWorldPoint(positionOnScreen);

                var viewportPosition = MainControl.mainCamera.ScreenToViewportPoint(positionOnScreen);

                if (_activationLasMousePosition != positionOnScreen)
                {
                    _activationLasMousePosition = positionOnScreen;
                    _activationCard.AnimationStart(new CardFollowMouseAnimation(_activationCard, positionTransformed));
                }

                // Above this viewport height the card counts as played. The queue is started at
                // most once, because QueueStarted guards the call; the activation mode then
                // decides whether the card moves to the target or keeps following.
                if (viewportPosition.y > 0.23148148)
                {
                    if (!RootModel.QueueStarted())
                    {
                        RootModel.QueueStart();

                        _activationCard.ObtainView().TriggerGlowActivation(true);

                        Debug.Log("Play card activation animation");
                    }

                    switch (_activationMode)
                    {
                        case ISelectorItem.ActivationMode.Static:
                            // FINISH
                            _activationMouseFollow = false;
                            ActivationMoveToTarget();
                            break;
                        case ISelectorItem.ActivationMode.MouseFollow:
                            // The card keeps following the mouse. The activation callback fires
                            // only on the first frame above the threshold, because it is then
                            // cleared.
                            _activationCallback
                                ?.Invoke(); // finish dock of the rest, moves them away from the played card
                            _activationCallback =
                                null; // prevent following calls
                            break;
                        default:
                            throw new InvalidEnumArgumentException("Invalid activation mode");
                    }
                }
                else if (RootModel.QueueStarted() && RootModel.QueueWaitingForInitialTarget())
                {
                    // RESET TARGETS -> REMOVE INIT TARGET SELECTION
                    RootModel.QueueObjectInit(null);
                    // Runs on every frame the pointer is below the threshold while the queue still
                    // waits for its initial target. Initializing with null and then with the card
                    // again discards any initial target already picked.
                    RootModel.QueueObjectInit(_activationCard);
                }
            }
        }

        /// <summary>
        /// Starts the side-specific animation toward the stored target with the stored callback. It
        /// reads only the _activation fields, so it needs InitActivationSequence to have set them
        /// first.
        /// </summary>
        public void ActivationMoveToTarget()
        {
            if (IsMain())
            {
                _activationCard.AnimationStart(new CardActivationMainAnimation(_activationCard,
                    Constants.CardToActivatedMainDuration, _activationCallback, _activationTarget));
            }
            else
            {
                _activationCard.AnimationStart(new CardActivationEnemyAnimation(_activationCard,
                    Constants.CardToActivatedEnemyDuration,
                    _activationCallback, _activationTarget));
            }
        }

        /// <summary>
        /// After this, Update stops driving the mouse follow, and MoveCardsToDocked no longer skips
        /// the former activation card. The mode falls back to Static.
        /// </summary>
        public void CancelActivationSequence()
        {
            lock (this)
            {
                _activationCallback = null;
                _activationCard = null;
                _activationMouseFollow = false;
                _activationLasMousePosition = Vector2.zero;
                _activationMode = ISelectorItem.ActivationMode.Static;
            }
        }

        /// <summary>
        /// Sets front visibility by whether the current side is the player and refreshes the view.
        /// Only the animated path cancels the activation sequence and re-docks the hand; both paths
        /// invoke the callback immediately.
        /// </summary>
        public virtual void CardDeactivated(CardInstanceControl card, bool animate, Animation.Callback callback)
        {
            card.ObtainStats().visibleFront =
                RootModel.CurrentSideIsPlayer();
            card.ObtainView().UpdateView();

            if (animate)
            {
                CancelActivationSequence();

                MoveCardsToDocked(null);

                if (callback != null)
                {
                    callback.Invoke();
                }
            }
            else
            {
                callback?.Invoke();
            }
        }

        public void SetPosition(Transform placeholderTransform)
        {
            positionTransform = placeholderTransform;
            transform.position = positionTransform.position;
        }

        public void SetActivationPointPosition(Transform placeholderTransform)
        {
            activationCenterTransform = placeholderTransform;
        }

        public void SetActivationPointScale(Vector3 handActivationScaleMain)
        {
            activatedCardScale = handActivationScaleMain;
        }

        public void UpdateDockedCardsPositionsAndMove()
        {
            UpdateDockedPositions();
            MoveCardsToDocked(null);
        }

        /// <summary>
        /// Selection handler subscribed to each card in AddCard; it shows the tooltip on select and
        /// hides it on deselect.
        /// </summary>
        private void OnCardSelectionChanged(bool selected, CardInstanceControl selection,
            BaseEventData pointerEventData)
        {
            if (selected)
            {
                CardSelected(selection);
                selection.ObtainView().ToggleTooltip(true);
            }
            else
            {
                CardDeselected(selection);
                selection.ObtainView().ToggleTooltip(false);
            }
        }

        /// <summary>
        /// Remembers the hovered card, plays its hover emitter only if it is docked, lifts its sort
        /// order, and re-docks. The spread and the hover animation read the card's selected stat,
        /// not _selectedCard.
        /// </summary>
        public void CardSelected(CardInstanceControl selection)
        {
            Debug.Log($"hover enter {selection.name}");
            _selectedCard = selection;

            if (selection.ObtainStats().docked && selection.hoverEmitter != null)
            {
                selection.hoverEmitter.Play();
            }

            selection.ObtainView().SetSortOrder(HoverZIndex);

            MoveCardsToDocked(null);
        }

        /// <summary>
        /// An activated card keeps its tooltip and its raised sort order; any other card goes back
        /// to its sibling index. Deselecting always cancels the activation sequence, so moving
        /// focus off a mouse-following card ends the follow.
        /// </summary>
        public void CardDeselected(CardInstanceControl selection)
        {
            Debug.Log($"hover exit {selection.name}");
            _selectedCard = null;

            if (!selection.ObtainStats().activated)
            {
                selection.ObtainView().ToggleTooltip(false);
                selection.ObtainView().SetSortOrder(selection.transform.GetSiblingIndex());
            }

            CancelActivationSequence();

            MoveCardsToDocked(null);
        }

        /// <summary>
        /// The navigation kind also decides, in MoveCardsToDocked, whether a card that finishes
        /// docking becomes interactable again.
        /// </summary>
        public void NormalNavigation()
        {
            _navigationKind = NavigationKind.Normal;
            UpdateNavigation();
        }

        public void DisableNavigation()
        {
            _navigationKind = NavigationKind.Disabled;
            UpdateNavigation();
        }

        /// <summary>
        /// Read only at the start of CardDrawControlCoroutine, so setting it while a coroutine is
        /// already drawing doesn't pause that coroutine.
        /// </summary>
        public void Reshuffling(bool state)
        {
            _reshuffling = state;
        }

        /// <summary>
        /// New cards start undocked, so layout and navigation leave them out until the draw
        /// coroutine docks them. Only the main side gives them automatic navigation.
        /// </summary>
        public override void AddCard(CardInstanceControl card, Animation.Callback callback)
        {
            base.AddCard(card, callback);

            card.OnSelectionChangedSubscribe(OnCardSelectionChanged);
            card.ObtainStats().docked = false;
            UpdateNavigation();

            if (IsMain())
            {
                card.View.selectable.navigation = new UnityEngine.UI.Navigation()
                {
                    mode = UnityEngine.UI.Navigation.Mode.Automatic
                };
            }
        }

        /// <summary>
        /// Unsubscribes the card, removes its navigation and clears its docked and activated flags
        /// so it drops out of the layout, then lays out the remaining cards again. The UI selection
        /// is cleared if it still points at the removed card.
        /// </summary>
        public override void RemoveCard(CardInstanceControl card)
        {
            base.RemoveCard(card);

            card.OnSelectionChangedUnsubscribe(OnCardSelectionChanged);
            card.ObtainView().selectable.navigation = new UnityEngine.UI.Navigation()
            {
                mode = UnityEngine.UI.Navigation.Mode.None
            };
            card.ObtainStats().activated = false;
            card.ObtainStats().docked = false;
            UpdateDockedPositions();
            MoveCardsToDocked(null);
            UpdateNavigation();

            if (EventSystem.current.currentSelectedGameObject == card.ObtainView().gameObject)
            {
                RootControl.SetSelected(null);
            }
        }

        public CardInstanceControl SelectedCard()
        {
            return _selectedCard;
        }

        /// <summary>
        /// In Normal mode, every card first gets automatic navigation, then docked cards are linked
        /// in a left/right ring. With docked A, B and C, A's left is C and its right is B, and C's
        /// right wraps to A. A single docked card points to itself both ways, and with none docked
        /// the loop doesn't run. In Disabled mode every card loses navigation.
        /// </summary>
        private void UpdateNavigation()
        {
            Selectable left, right;
            switch (_navigationKind)
            {
                case NavigationKind.Normal:
                    left = null;
                    right = null;
                    foreach (var card in cards)
                    {
                        card.ObtainView().selectable.navigation = new UnityEngine.UI.Navigation()
                        {
                            mode = UnityEngine.UI.Navigation.Mode.Automatic
                        };
                    }

                    // we need to encircle ONLY DOCKED
                    var navigationCards = cards.Where(card => card.ObtainStats().docked).ToList();

                    for (int i = 0; i < navigationCards.Count(); i++)
                    {
                        left = i > 0 ? navigationCards[i - 1].ObtainView().selectable : navigationCards.Last().ObtainView()
                            .selectable;
                        right = i < navigationCards.Count - 1 ? navigationCards[i + 1].ObtainView().selectable :
                            navigationCards.First().ObtainView().selectable;

                        navigationCards[i].ObtainView().UpdateNavigation(left, right, null, null);
                    }

                    break;
                case NavigationKind.Disabled:
                    foreach (var card in cards)
                    {
                        card.ObtainView().selectable.navigation = new UnityEngine.UI.Navigation()
                        {
                            mode = UnityEngine.UI.Navigation.Mode.None
                        };

                        card.ObtainView().UpdateNavigation(null, null, null, null);
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Lays out only docked cards, in list order, centred on the hand's x. With two or more
        /// cards, cardSpace is the larger of overlapSynchronized and (count*w -
        /// minSpace)/(count-1). When the second value wins, fullWidth = count*w -
        /// (count-1)*cardSpace equals minSpace, so the row keeps a fixed width; when the first
        /// wins, the row is narrower. With zero or one card, cardSpace is overlapSynchronized.
        /// </summary>
        public void UpdateDockedPositions()
        {
            var selectedCardIndex = cards.FindIndex(card => card.ObtainStats().selected);
            var activatedCardIndex = cards.FindIndex(card => card.ObtainStats().activated);
            var docked = cards.Where(card => card.ObtainStats().docked).ToList();
            int count = docked.Count;
            int i = 0;
            var currentScale = transform.lossyScale;
            float cardSynchronizedWidth =
                (float)(CardInstanceView.SmallCardWidth * (10.0 / 540));
            float overlapSynchronized = 15f * 10.0f / 540;
            float minSpace = 400f / 18f;
            float cardSpace =
                count >= 2 ? Math.Max(overlapSynchronized, (count * cardSynchronizedWidth - minSpace) / (count - 1)) :
                overlapSynchronized;
            float fullWidth = (count) * (cardSynchronizedWidth - cardSpace) + cardSpace;
            float overlap = (cardSynchronizedWidth - cardSpace);

            for (var index = 0; index < docked.Count; index++)
            {
                var card = docked[index];
                // The other side stacks every docked card on the hand position with no view
                // offset.
                if (!IsMain())
                {
                    card.ObtainView().SetDockedPosition(transform.position, transform.position, Vector3.zero, false);
                    continue;
                }

                // Cards at odd positions in the row get the height offset, so heights alternate
                // along the row.
                var addHeight = i % 2 == 1;

                float magicNumber;

                var overlapScale = 2.1f * cardSynchronizedWidth / 2 - 2 * overlap + 0.6481482f;
                var overlapShift = overlapScale / -CardHoveringOffsets.Length;
                var shiftToCenter = 3.0f * overlapScale / 2.0f;

                // The spread applies only while a card is selected and none is activated. Each
                // other card moves away by the larger of its table entry and currentOverlap, with
                // the sign set by the side it is on. For example, with selected index 2 and card
                // index 0, the difference is -2 and overlapIndex is 1, so the card moves left by
                // max(table[1], overlapShift + shiftToCenter).
                if (activatedCardIndex == -1 && selectedCardIndex > -1 &&
                    selectedCardIndex != index) //if something is being selected
                {
                    var selectedIndexDifference = index - selectedCardIndex;
                    var overlapIndex = Math.Abs(selectedIndexDifference) - 1;
                    var hoverOffset = overlapIndex >= CardHoveringOffsets.Length
                        ? 0.0f
                        : (float)CardHoveringOffsets[overlapIndex];
                    var currentOverlap = overlapShift * overlapIndex + shiftToCenter;
                    // Only the immediate neighbour is limited, to at most 1.05 card widths minus
                    // the overlap.
                    if (overlapIndex == 0)
                        currentOverlap = Math.Min(currentOverlap,
                            1.05f * cardSynchronizedWidth - overlap); // clamp when first card is hovered
                    magicNumber = Math.Max(hoverOffset,
                        currentOverlap);
                    magicNumber *= selectedIndexDifference < 0 ? -1 : 1;
                    Debug.Log($"selection offset {selectedIndexDifference} {magicNumber}");
                }
                else
                {
                    magicNumber = 0;
                }

                // The spread offset is added after centring, so it shifts cards around the same
                // base layout.
                var positionX = transform.position.x + i * (cardSynchronizedWidth - cardSpace) - fullWidth / 2 +
                                cardSynchronizedWidth / 2 + magicNumber;
                // A card counts as raised when it got a positive height offset; raised cards get
                // no extra view offset, while unraised ones get DockedOffsetPixels, scaled by the
                // same factor and divided by the hand's y scale.
                var heightOffset = (addHeight ? CardInstanceView.DockedOffsetPixels : 0.0f) * currentScale.y;
                var raised = heightOffset > 0f;

                var dockedPositionTop = new Vector3(
                    positionX,
                    transform.position.y + 1f + heightOffset,
                    0f
                );
                // The bottom position always includes the docked offset; the top position includes
                // it only for raised cards.
                var dockedPositionBottom = new Vector3(
                    positionX,
                    transform.position.y + 1f + CardInstanceView.DockedOffsetPixels * currentScale.y,
                    0f
                );
                var viewPosition = new Vector3(0f,
                    150f + (float)((raised ? 0 : CardInstanceView.DockedOffsetPixels) * (10.0 / 540) /
                                   transform.lossyScale.y), 0f);

                card.ObtainView().SetDockedPosition(dockedPositionBottom, dockedPositionTop, viewPosition, raised);
                i++;
            }
        }

        /// <summary>
        /// Returns while a coroutine is running; that coroutine still draws cards queued later,
        /// because it loops until the queue is empty.
        /// </summary>
        private void AnimateDraw()
        {
            if (_drawingCoroutine != null)
                return;

            if (_cardsToDraw.Count > 0)
                _drawingCoroutine = StartCoroutine(CardDrawControlCoroutine());
        }

        /// <summary>
        /// Waits in 1/60 s steps while reshuffling, then draws queued cards one at a time, with
        /// CardDrawDelay between them.
        /// </summary>
        protected IEnumerator CardDrawControlCoroutine()
        {
            var cardsDrawn = 0;
            while (_reshuffling)
            {
                // do not able to draw cards while reshuffling
                yield return new WaitForSeconds(1f / 60f);
            }

            while (_cardsToDraw.Count > 0)
            {
                var drawing = _cardsToDraw.Dequeue();

                Debug.Log("Drawing card " + (drawing.Item1 != null ? drawing.Item1.name : "null"));
                var card = drawing.Item1;
                // A null entry still runs its callback, so whoever waits on it gets completion.
                if (card == null)
                {
                    drawing.Item2?.Invoke();
                    continue;
                }

                // The card is marked docked before MoveCardsToDocked so the layout includes it; it
                // has already left the queue, so that pass doesn't skip it.
                card.ObtainStats().docked = true;
                MoveCardsToDocked(); // docking the card and plays animation
                UpdateNavigation(); // update navigation of cards -> disable outgoing animation navigating and preselect it instead
                var dockedCount = cards.Count(other => other.ObtainStats().docked);
                // The duration grows by 2/60 s for each card already docked; with 3 docked it is
                // CardBaseDrawDuration + 4/60 s. The z offset is 20 for the first card of this
                // run, then 25, 30 and so on.
                card.AnimationStart(
                    new CardDrawingAnimation(card,
                        Constants.CardBaseDrawDuration + (dockedCount - 1) * 2.0f / 60.0f,
                        new Vector3(0, 0, 20 + cardsDrawn * 5),
                        drawing.Item2));

                cardsDrawn++;
                yield return new WaitForSeconds(Constants.CardDrawDelay);
            }

            // Clearing the handle lets the next AnimateDraw start a new coroutine.
            _drawingCoroutine = null;
        }

        /// <summary>
        /// Recomputes positions, then animates each docked card that isn't activated, isn't
        /// following the mouse for activation, isn't in skip and isn't still queued for drawing.
        /// The other side stops after this filter and animates nothing here.
        /// </summary>
        public void MoveCardsToDocked(List<CardInstanceControl> skip = null)
        {
            var currentDraw = new List<CardInstanceControl>();
            UpdateDockedPositions();
            foreach (var card in cards)
            {
                if (!card.ObtainStats().docked)
                {
                    continue;
                }

                if (card.ObtainStats().activated)
                {
                    continue;
                }

                if (_activationCard == card && _activationMouseFollow)
                {
                    continue;
                }

                if (skip != null && skip.Contains(card))
                {
                    continue;
                }

                if (_cardsToDraw.Any(toDraw => toDraw.Item1 == card))
                {
                    continue;
                }

                currentDraw.Add(card);

                if (!IsMain())
                {
                    continue;
                }

                // A selected card plays the hover animation and ends at its hover holder position
                // and scale. Other cards hide their tooltip and dock, and become interactable only
                // under Normal navigation once docking completes.
                if (card.ObtainStats().selected)
                {
                    card.AnimationStart(new CardHoverOnAnimation(card,
                        new Animation.Callback(() =>
                        {
                            card.ObtainView().viewHolder.localPosition = card.ObtainView().viewHolderHoverPosition;
                            card.ObtainView().SetViewHolderScale(Constants.HandCardHoverScale);
                        })));
                }
                else
                {
                    var callback = new Animation.Callback(() =>
                    {
                        card.SetInteractable(_navigationKind == NavigationKind.Normal);
                    });

                    card.ObtainView().ToggleTooltip(false);

                    card.AnimationStart(new CardDockingAnimation(card, Constants.CardToDockedDuration, callback));
                }
            }
        }

        /// <summary>
        /// Keeps the hand on its placeholder each frame, then, under the lock, advances the
        /// mouse-follow activation if it is active.
        /// </summary>
        public void Update()
        {
            if (positionTransform != null && positionTransform.position != transform.position)
            {
                transform.position = positionTransform.position;
            }

            lock (this)
            {
                if (_activationMouseFollow)
                {
                    // In MouseFollow mode, a left click while the queue waits for its initial
                    // target confirms the card's init selector and ends the follow; otherwise the
                    // follow goes on this frame.
                    if (_activationMode == ISelectorItem.ActivationMode.MouseFollow &&
                        Mouse.current.leftButton.wasPressedThisFrame
                        && RootModel.QueueStarted() && RootModel.QueueWaitingForInitialTarget())
                    {
                        _activationCard.GetInitSelectorItem().Confirm();
                        _activationMouseFollow = false;
                    }
                    else
                    {
                        ActivationMouseFollow();
                    }
                }
            }
        }

    }
}
