/*
 * A non-abstract ScreenControl that adds no members of its own.
 */
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CALRIVAN.Generics
{
  public class SimpleScreenControl : ScreenControl
  {
  }
}
