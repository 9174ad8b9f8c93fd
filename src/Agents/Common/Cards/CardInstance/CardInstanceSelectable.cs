/*
 * A card selectable that navigates in each of the four directions to an assigned neighbour when
 * one is set, and otherwise falls back to Unity's normal Selectable navigation.
 */
using UnityEngine;
using UnityEngine.UI;

using Object = System.Object;

namespace Agents.Common.Cards.CardInstance
{
public class CardInstanceSelectable : Selectable
{
	/// <summary>
	/// Leave a neighbour unassigned to keep the base lookup for that direction.
	/// </summary>
	public Selectable upSelectable;
	public Selectable downSelectable;
	public Selectable leftSelectable;
	public Selectable rightSelectable;

	public override Selectable FindSelectableOnUp() 
	{
		if (upSelectable != null)
			return upSelectable;

	  return base.FindSelectableOnUp();
	}

	public override Selectable FindSelectableOnDown()
	{
		if (downSelectable != null)
			return downSelectable;

	  
	  return base.FindSelectableOnDown();
	}

	public override Selectable FindSelectableOnLeft ()
	{
		if (leftSelectable != null)
			return leftSelectable;

	  return base.FindSelectableOnLeft();
	}

	public override Selectable FindSelectableOnRight()
	{
		if (rightSelectable != null)
			return rightSelectable;

	  return base.FindSelectableOnRight();
	}
}
}
