/*
 * Base view; the generic form also fills Control from a component on the same object when it was
 * not assigned.
 */
using UnityEngine;

namespace CALRIVAN.Generics
{
  public class View : MonoBehaviour
  {
    public virtual void Init()
    {
    }
  }

  public class View<TControl> : View where TControl : Control
  {
    public TControl Control;

    public override void Init()
    {
      base.Init();
      
      if (Control is null)
        Control = GetComponent<TControl>();
    }
  }
}
