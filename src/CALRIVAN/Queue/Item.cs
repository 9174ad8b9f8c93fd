using System;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using FMODUnity;
using CALRIVAN.Interaction;
using UnityEngine;

namespace CALRIVAN.Queue
{
  /// <summary>Queue Item Object Scripts</summary>
  public class Item : MonoBehaviour
  {
    /// <summary>Unique ID for the queue item</summary>
    public string id;

    /// <summary>Full reference to the holder card model</summary>
    private CardInstanceControl _cardInstance;

    private void Awake()
    {
      // The item must sit on a direct child of the card object. On a root object transform.parent
      // is null and this throws.
      _cardInstance = transform.parent.GetComponent<CardInstanceControl>();
    }

    /// <summary>Process the card and execute relevant script to data</summary>
    /// <param name="state">
    ///   Base state of the game at the time of completion. Contains reference
    ///   to current round, current player turn, whether it is a main player or
    ///   enemy player and it's respective data.
    /// </param>
    public virtual void Process(CardsBaseState state)
    {
      // Completes at once, so an item with no behaviour never stalls the queue.
      state.QueueItemCompleted();
    }
    
    public virtual void PreviewProcess(CardsBaseState state)
    {
      state.QueueItemCompleted();
    }

    /// <summary>Used primarily to setup modifiers before the card is processed</summary>
    /// <param name="walker">
    ///   The walker instance will walk to the next item in queue before it has 
    ///   been completed.
    /// </param>
    /// <param name="stats">
    ///   Card stats where all modifiers will apply to. Use these to obtain 
    ///   current and previous modifiers to get said value.
    /// </param>
    /// <param name="state">
    ///   Base state of the game at the time of completion. Contains reference
    ///   to current round, current player turn, whether it is a main player or
    ///   enemy player and it's respective data.
    /// </param>
    public virtual void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, CardsBaseState state)
    {
      // Every override must call walker.Next() or walker.SkipTo(). QueueWalker.Iterate only moves
      // on through those calls.
      walker.Next();
    }

    /// <summary>For processes that do not complete in one step, i.e, status effects</summary>
    /// <returns>Whether or not this process has been completed</returns>
    public virtual bool Complete()
    {
      return false;
    }

    /// <summary>Triggers when this event has been cleared from queue</summary>
    public virtual void OnRemoveFromQueue() { }

    /// <summary>Obtain a reference to the card that owns this script</summary>
    /// <returns>A reference to it's corresponding cardcontrol script</returns>
    protected CardInstanceControl CardControl()
    {
      return _cardInstance;
    }

    protected ICardsPlayerControl CardOwner()
    {
      return _cardInstance.ObtainStats().owner;
    }

    protected T CardOwner<T>() where T : class, ICardsPlayerControl
    {
      // Returns null rather than throwing when the owner is not a T.
      return CardOwner() as T;
    }

    protected CardInstanceStats CardStats()
    {
      return CardControl().ObtainStats();
    }

    protected CardInstanceControl LastPlayedCard()
    {
      // Takes the most recent LastPlayedCard modifier. Last() throws InvalidOperationException
      // when the card has none.
      return CardStats().ModifiersOfType<CardInstanceStats.LastPlayedCard>().Last().card;
    }
  }

  /// <summary>Queue item bound to a specific kind of game state</summary>
  public abstract class Item<TBaseStateModel> : Item where TBaseStateModel : CardsBaseState
  {
    public abstract void Process(TBaseStateModel state);

    /// <summary>
    /// Sealed so that every call goes to the typed overload. A state of any other type throws, so
    /// the item only works with a matching state.
    /// </summary>
    public sealed override void Process(CardsBaseState state)
    {
      if (state is TBaseStateModel model)
      {
        Process(model);
        return;
      }
      throw new Exception("Illegal base state class");
    }

    public virtual void PreviewProcess(TBaseStateModel state)
    {
      // By default the typed preview completes at once without touching the state.
      state.QueueItemCompleted();
    }

    public sealed override void PreviewProcess(CardsBaseState state)
    {
      if (state is TBaseStateModel model)
      {
        PreviewProcess(model);
        return;
      }
      throw new Exception("Illegal base state class");
    }
  }
}
