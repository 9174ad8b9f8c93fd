/*
 * Base for controls nested under a screen: Init looks up the screen control and screen model on
 * the hierarchy's root object before running the generic model and view setup.
 */
using UnityEngine;

namespace CALRIVAN.Generics
{
  public abstract class ChildControl<TScreen, TScreenModel, TModel, TView> : Control<TModel, TView> 
    where TScreen : ScreenControl
    where TScreenModel : Model
    where TView : View
    where TModel : Model
  {
    protected TScreen RootControl { get; private set; }
    internal protected TScreenModel RootModel { get; private set; }

    protected override void Init()
    {
      var root = transform.root;
      RootControl = root.GetComponent<TScreen>();
      RootModel = root.GetComponent<TScreenModel>();
      
      base.Init();
    }
  }
}
