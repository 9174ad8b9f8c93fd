using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Cards;
using FMODUnity;
using System.Collections;
using UnityEngine;

namespace CALRIVAN.Queue
{
  /// <summary>Handles and runs the queue system when a card is activated</summary>
  public class QueueHandler
  {
    #region PUBLIC_VARS

    // Queue current card in progress.
    public CardInstanceControl queueCard;

    // Modifiers of the card to be queued.
    public List<CardInstanceStats.CardStatsModifier> queueModifiers;

    #endregion

    #region PRIVATE_VARS

    /// <summary>Connects to the parent object that holds all queue items</summary>
    private ICardQueueHandler _cardQueueHandler;

    /// <summary>List of all machines in the queue</summary>
    private List<Item> _list;

    // <summary>State of the game</summary>
    private CardsBaseState _model;

    /// <summary>Whether or not this queue has been paused</summary>
    public bool pause;

    /// <summary>Whether or not to proceed after the queue control has backtracked</summary>
    public bool pauseWait;

    // Lock queue handle, whether is actived locally or by control itself.
    public bool queueLock;

    // Queue handler actived or not.
    public bool queueActive;

    /// <summary>
    /// Set by StartQueue and reset by QueueEnded and ClearQueue.
    /// </summary>
    public bool initialSelectorStarted;

    /// <summary>
    /// Set when the first item completes outside a preview, and reset by ClearQueue.
    /// </summary>
    public bool initialSelectorCompleted;

    /// <summary>
    /// Recomputed for each card, and false when there is no card.
    /// </summary>
    public bool gameOverCheck;

    /// <summary>Whether or not we are previewing this queue for card descriptions</summary>
    private bool _preview;

    /// <summary>Index of the queue items</summary>
    private int _currentIndex;
    /// <summary>
    /// A separate cursor, so walking a preview never moves _currentIndex.
    /// </summary>
    private int _previewIndex;

    #endregion
    /// <summary>Queue Handler constructor</summary>
    /// <param name="control">Parent object that holds all the queue items</param>
    /// <param name="model">State of the game</param>
    public QueueHandler(ICardQueueHandler control, CardsBaseState model)
    {
      pause = false;
      pauseWait = false;
      _model = model;
      _cardQueueHandler = control;
      _list = new List<Item>();
      queueLock = false;
      queueActive = false;
    }


    #region QUEUE_HANDLER
    /// <summary>Assign child objects to queue handler</summary>
    /// <param name="card">Object containing a queue setup for card actions</param>
    public void SetQueueObject(CardInstanceControl card)
    {
      queueCard = card;
      _currentIndex = 0;
      gameOverCheck = card != null && !card.ObtainStats().skipGameOverCheck;
      
      // A new list for every card, so anyone still holding the previous list no longer sees
      // changes.
      queueModifiers = new List<CardInstanceStats.CardStatsModifier>();

      // A null card clears the queue and leaves the modifier list empty.
      if (card is null)
      {
        ClearQueue();
        return;
      }

      // Modifiers are refreshed before they are copied, so the queue starts from this activation's
      // modifier objects rather than earlier ones.
      card.UpdateModifiers(_model);
      
      queueModifiers.AddRange(card.ObtainStats().Modifiers());
      
      queueActive = true;
      // Stays locked until ClearQueue, unless an item unlocks it for a while.
      queueLock = true;

      var cardItems = card.Queue();
      if (cardItems == null)
        return;
      
      // Items are appended. Only ClearQueue empties the list, so the previous queue must have been
      // cleared first.
      foreach (var cardItem in cardItems)
      {
        _list.Add(cardItem);
      }
    }

    /// <summary>Initiate the start of queue processing</summary>
    public void StartQueue()
    {
      // Starts at the current index, which SetQueueObject sets to 0.
      initialSelectorStarted = true;
      ExecuteCurrent();
    }

    /// <summary>
    /// Complete the current script in the queue and begin execution of the next element if one exists, otherwise
    /// clear the queue.
    /// </summary>
    public void ItemCompleted()
    {
      // Check if the queue control wants to wait for something
      if (pause)
      {
        // While paused, the completion is only recorded. Resume replays it.
        pauseWait = true;
        return;
      }
      
      // Advances only if another item follows and the current player is alive. With gameOverCheck
      // set, a game over also ends the queue. Every other case falls through to the clearing code
      // below.
      if (HasNext() && _model.CurrentPlayersStats().alive)
      {
        if (!gameOverCheck || !_model.CheckGameOver())
        {
          var stateCallback = new Animation.Callback(() =>
          {
            Debug.Log($"Main Card Queue item completed / current index {Index()} / class {_list[Index()].GetType()}");
            IncrementIndex();
            ExecuteCurrent();
          });

          // When the first item completes, QueueRun is called, including during a preview. Outside
          // a preview, the start animation plays and the index moves on only in its callback.
          var firstItem = Index() == 0;
          if (firstItem)
          {
            if (!_preview)
              initialSelectorCompleted = true;
            _model.QueueRun();
          }
          
          if (firstItem && !_preview)
          {
            CardAnimation animation;
            if (!queueCard.ObtainStats().owner.IsMain())
            {
              animation = new CardStartPlayingEnemyAnimation(queueCard, Constants.CardStartPlayingEnemyDuration,
                stateCallback);
            }
            else
            {
              var activationMode = queueCard.GetActivationMode();
              animation = new CardStartPlayingMainAnimation(queueCard, Constants.CardStartPlayingMainDuration, stateCallback, activationMode);
            }

            queueCard.AnimationStart(animation);

            return;
          }

          // Later items advance at once. The next Process runs inside this call, so items that
          // complete synchronously nest these calls.
          stateCallback.Invoke();
          return;
        }
      }

      // Logging reads the current item before ClearQueue empties the list. Swapping the two calls
      // would index an empty list.
      Debug.Log($"Main Card Queue last item completed / current index {Index()} / class {_list[Index()].GetType()}");
      ClearQueue();
      QueueEnded();
    }

    /// <summary>Same as item completed, but for a queue preview</summary>
    public void StartPreview()
    {
      // Starts from a copy of the current index. With _preview set, ClearQueue and QueueEnded do
      // nothing, the start animation is skipped, and items run PreviewProcess.
      _preview = true;
      _previewIndex = _currentIndex;
      
      Debug.Log($"start preview / current index {Index()} / class {_list[Index()].GetType()}");
      
      ItemCompleted();
      
      // Only items reached synchronously inside ItemCompleted are previewed. Callbacks that arrive
      // later run as normal items.
      _preview = false;
    }

    /// <summary>Skip the interpreter to a specific index</summary>
    /// <param name="destination">The index we want to go to</param>
    public void SkipTo(string destination)
    {
      // Stops with the matching item next in line, so the following completion increments onto it
      // and runs it. For example, with ids a, b, c at index 0, SkipTo("c") leaves the index at 1.
      // If no id matches, the index stops at the last item.
      while (Index() + 1 < _list.Count && _list[Index() + 1].id != destination)
      {
        IncrementIndex();
      }
    }

    /// <summary>Access card modifiers</summary>
    /// <returns>List of modifiers</returns>
    public List<CardInstanceStats.CardStatsModifier> CardModifiers()
    {
      return queueModifiers;
    }

    /// <summary>Access card modifiers</summary>
    /// <returns>List of modifiers</returns>
    public List<T> CardModifiers<T>() where T : CardInstanceStats.CardStatsModifier
    {
      // Returns a new filtered list in queue order. Adding to it does not change the queue's
      // modifiers.
      return CardModifiers().OfType<T>().ToList();
    }
    #endregion
    #region INTERNAL_FUNCTIONS

    /// <summary>Whether another item follows the current one in the queue</summary>
    private bool HasNext()
    {
      return _list.Count > Index() + 1;
    }

    /// <summary>Processes current item</summary>
    private void ExecuteCurrent()
    {
      if (_preview)
      {
        _list[Index()].PreviewProcess(_model);
      }
      else
      {
        Debug.Log($"Main Card Queue execute current item / current index {Index()} / class {_list[Index()].GetType()}");
        _list[Index()].Process(_model);
      }
      
    }

    /// <summary>Called whenever the queue has ended</summary>
    private void QueueEnded()
    {
      if (_preview)
        return;
      
      initialSelectorStarted = false;
      // The parent is notified while queueCard is still set. It is cleared only afterwards.
      _cardQueueHandler.QueueEnded(this);
      queueCard = null;
    }

    /// <summary>Clears the current queue and resets the index</summary>
    private void ClearQueue()
    {
      if (_preview)
        return;
      
      _currentIndex = 0;
      // Items are removed from the front, and each one gets OnRemoveFromQueue first so it can
      // release its selector.
      while (_list.Count > 0)
      {
        _list[0].OnRemoveFromQueue();
        _list.RemoveAt(0);
      }
      queueLock = false;
      queueActive = false;
      
      initialSelectorStarted = false;
      initialSelectorCompleted = false;
    }
    
    /// <summary>Gets the index we should use</summary>
    /// <returns>Index number</returns>
    private int Index()
    {
      return _preview ? _previewIndex : _currentIndex;
    }
    
    /// <summary>Increments the index number</summary>
    /// <returns>Index number before the increment</returns>
    private int IncrementIndex()
    {
      // Post-increment returns the old value, for example 2 when moving from 2 to 3.
      return _preview ? _previewIndex++ : _currentIndex++;
    }
    
    public void Pause()
    {
      lock (this)
      {
        pause = true;
        // Resets pauseWait, so only a completion that arrives after this pause is replayed.
        pauseWait = false;
      }
    }

    public void Resume()
    {
      lock (this)
      {
        // Replays a completion only if one arrived while paused. The pause flag is dropped first
        // so that ItemCompleted proceeds instead of recording the completion again.
        if (pause && pauseWait)
        {
          pause = false;
          pauseWait = false;
          ItemCompleted();
        }

        pause = false;
        pauseWait = false;
      }
    }
    #endregion
  }
}
