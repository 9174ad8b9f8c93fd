/*
 * Describes a card pose as five optional targets, each a flag saying whether the property is
 * driven plus its value, and gives that pose vector-style arithmetic. CardInstanceControl
 * snapshots the view into one of these, subtracts the snapshot from each animation's target to get
 * a per-frame difference, and adds the difference back onto the view. Flags combine with OR under
 * + and -, so a difference keeps the flags of its target, because snapshots have none set.
 */
using System;
using UnityEngine;

namespace Agents.Common.Cards.CardInstance
{
  public class CardAnimationState
  {
    /// <summary>
    /// Chooses which target field AnimateProperty in CardInstanceControl reads and writes.
    /// </summary>
    public enum Property
    {
      ViewPosition,
      HolderPosition,
      Rotation,
      Scale,
      CardOpacity
    }
        
    /// <summary>
    /// Label only; the operators build expression strings from it such as "(A - B)", and ToString
    /// prints it.
    /// </summary>
    public string name;
    /// <summary>
    /// Item1 marks the property as driven and Item2 holds the value. View position is in world
    /// space, while holder position, rotation and scale are the view holder's local values.
    /// </summary>
    public Tuple<bool, Vector3> targetViewPosition;
    public Tuple<bool, Vector3> targetHolderPosition;
    public Tuple<bool, Vector3> targetRotation;
    public Tuple<bool, Vector3> targetScale;
    public Tuple<bool, float> targetCardOpacity;
        
    /// <summary>
    /// The operators build their result with the default 1 and carry neither operand's weight, so
    /// callers copy it back when they need it.
    /// </summary>
    public float weight = 1f;

    /// <summary>
    /// Every flag is false and every value zero, so this is the neutral operand for + and the
    /// starting point the operators fill in.
    /// </summary>
    public CardAnimationState()
    {
      targetHolderPosition = new Tuple<bool, Vector3>(false, Vector3.zero);
      targetViewPosition = new Tuple<bool, Vector3>(false, Vector3.zero);
      targetRotation = new Tuple<bool, Vector3>(false, Vector3.zero);
      targetScale = new Tuple<bool, Vector3>(false, Vector3.zero);
      targetCardOpacity = new Tuple<bool, float>(false, 0f);
    }

    /// <summary>
    /// Snapshot of the card as it is now, with all flags false; the name comes from the view's
    /// parent, which must exist or the lookup throws.
    /// </summary>
    public CardAnimationState(CardInstanceView view)
    {
      var viewHolder = view.viewHolder.transform;
      name = view.transform.parent.name;
      targetViewPosition = new Tuple<bool, Vector3>(false, view.transform.position);
      targetHolderPosition = new Tuple<bool, Vector3>(false, viewHolder.localPosition);
      targetRotation = new Tuple<bool, Vector3>(false, viewHolder.localEulerAngles);
      targetScale = new Tuple<bool, Vector3>(false, viewHolder.localScale);
      targetCardOpacity = new Tuple<bool, float>(false, view.frontSide.alpha);
    }

    /// <summary>
    /// Sums values component by component; a property is flagged in the result if either side flags
    /// it, even when the flagged side's value is zero.
    /// </summary>
    public static CardAnimationState operator +(CardAnimationState a, CardAnimationState b)
    {
      var result = new CardAnimationState();
      result.name = "(" + a.name + " + " + b.name + ")";
            
      result.targetViewPosition = new Tuple<bool, Vector3>
        ( a.targetViewPosition.Item1 || b.targetViewPosition.Item1
        , a.targetViewPosition.Item2 + b.targetViewPosition.Item2
        );

      result.targetHolderPosition = new Tuple<bool, Vector3>
        ( a.targetHolderPosition.Item1 || b.targetHolderPosition.Item1
        , a.targetHolderPosition.Item2 + b.targetHolderPosition.Item2
        );

      result.targetRotation = new Tuple<bool, Vector3>
        ( a.targetRotation.Item1 || b.targetRotation.Item1
        , a.targetRotation.Item2 + b.targetRotation.Item2
        );

      result.targetScale = new Tuple<bool, Vector3>
        ( a.targetScale.Item1 || b.targetScale.Item1
        , a.targetScale.Item2 + b.targetScale.Item2
        );

      result.targetCardOpacity = new Tuple<bool, float>
        ( a.targetCardOpacity.Item1 || b.targetCardOpacity.Item1
        , a.targetCardOpacity.Item2 + b.targetCardOpacity.Item2
        );
            
      return result;
    }
        
    /// <summary>
    /// Subtracts component by component with the same OR of flags. Example: a flagged target holder
    /// x of 8 minus an unflagged snapshot x of 5 gives a flagged 3, and adding that back to 5 lands
    /// on 8.
    /// </summary>
    public static CardAnimationState operator -(CardAnimationState a, CardAnimationState b)
    {
      var result = new CardAnimationState();
      result.name = "(" + a.name + " - " + b.name + ")";
            
      result.targetViewPosition = new Tuple<bool, Vector3>
        ( a.targetViewPosition.Item1 || b.targetViewPosition.Item1
          , a.targetViewPosition.Item2 - b.targetViewPosition.Item2
        );

      result.targetHolderPosition = new Tuple<bool, Vector3>
        ( a.targetHolderPosition.Item1 || b.targetHolderPosition.Item1
          , a.targetHolderPosition.Item2 - b.targetHolderPosition.Item2
        );

      result.targetRotation = new Tuple<bool, Vector3>
        ( a.targetRotation.Item1 || b.targetRotation.Item1
          , a.targetRotation.Item2 - b.targetRotation.Item2
        );

      result.targetScale = new Tuple<bool, Vector3>
        ( a.targetScale.Item1 || b.targetScale.Item1
          , a.targetScale.Item2 - b.targetScale.Item2
        );

      result.targetCardOpacity = new Tuple<bool, float>
        ( a.targetCardOpacity.Item1 || b.targetCardOpacity.Item1
          , a.targetCardOpacity.Item2 - b.targetCardOpacity.Item2
        );

      return result;
    }
        
    /// <summary>
    /// Scales every value, opacity included, by b and keeps a's flags, so scaling by 0 zeroes the
    /// values but leaves the properties flagged.
    /// </summary>
    public static CardAnimationState operator *(CardAnimationState a, float b)
    {
      return new CardAnimationState()
      {
        name = string.Format("({0} * {1})", a.name, b),
        targetViewPosition = new Tuple<bool, Vector3>
          ( a.targetViewPosition.Item1
          , a.targetViewPosition.Item2 * b
          ),

        targetHolderPosition = new Tuple<bool, Vector3>
          ( a.targetHolderPosition.Item1
          , a.targetHolderPosition.Item2 * b
          ),

        targetRotation = new Tuple<bool, Vector3>
          ( a.targetRotation.Item1
          , a.targetRotation.Item2 * b
          ),

        targetScale = new Tuple<bool, Vector3>
          ( a.targetScale.Item1
          , a.targetScale.Item2 * b
          ),

        targetCardOpacity = new Tuple<bool, float>
          ( a.targetCardOpacity.Item1
            , a.targetCardOpacity.Item2 * b
          )
      };
    }
        
    /// <summary>
    /// Multi-line dump of name, weight and each flag with its value; CardInstanceControl logs it
    /// when an animation finishes.
    /// </summary>
    public override string ToString()
    {
      return "State: " + name + " \n"
             + string.Format("weight: {0}\n", weight)
             + string.Format("view position: {0} {1}\n", targetViewPosition.Item1, targetViewPosition.Item2)
             + string.Format("holder position: {0} {1}\n", targetHolderPosition.Item1, targetHolderPosition.Item2)
             + string.Format("rotation: {0} {1}\n", targetRotation.Item1, targetRotation.Item2)
             + string.Format("scale: {0} {1}\n", targetScale.Item1, targetScale.Item2)
             + string.Format("card opacity: {0} {1}\n", targetCardOpacity.Item1, targetCardOpacity.Item2);
    }
  }
}
