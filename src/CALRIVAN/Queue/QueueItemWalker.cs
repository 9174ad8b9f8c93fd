using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;

namespace CALRIVAN.Queue
{
  /// <summary>This class is used to walk queue items before they are processed</summary>
  public class QueueWalker
  {
    /// <summary>Full reference to the holder card model</summary>
    private CardInstanceControl _card;

    /// <summary>List of the queue items</summary>
    private List<Item> _items;
    
    /// <summary>Our current item index</summary>
    private int _currentIndex;
    
    /// <summary>Construtor of the walker for queue items</summary>
    /// <param name="card">Cardcontrol script that holds all queue items</param>
    public QueueWalker(CardInstanceControl card)
    {
      _card = card;
      // Snapshot of the card's queue. Iterate takes a new one before each walk.
      _items = _card.Queue().ToList();
      _currentIndex = 0;
    }

    /// <summary>Walks through all items in the walker's queue </summary>
    /// <param name="baseState">
    ///   Base state of the game at the time of completion. Contains reference
    ///   to current round, current player turn, whether it is a main player or
    ///   enemy player and it's respective data.
    /// </param>
    public void Iterate(CardsBaseState baseState)
    {
      // Update our queue 
      _items = _card.Queue().ToList();
      // The index moves only when an item's UpdateModifiers calls Next or SkipTo. An item that
      // calls neither keeps this loop running forever.
      while (_currentIndex < _items.Count)
      {
        var path = _items[_currentIndex];
        path.UpdateModifiers(this, _card.ObtainStats(), baseState);
      }

      // Reset so that the next Iterate walks from the first item again.
      _currentIndex = 0;
    }
    
    /// <summary>Skip to a given index in the queue</summary>
    /// <param name="destination">Index to skip to</param>
    public void SkipTo(string destination)
    {
      // Stops on the first item with that id, or at the end when none matches. If the current item
      // already has that id, the walker does not move.
      while (_currentIndex < _items.Count && _items[_currentIndex].id != destination)
      {
        Next();
      }
    }

    /// <summary>Skip to the next queue item</summary>
    public void Next()
    {
      // There is no bounds check here. Iterate's loop condition stops the walk at the end.
      _currentIndex++;
    }
  }
}
