/*
 * Adds a model and a view. Init fills any field not set in the Inspector from components on the
 * same object, then initialises whichever were found.
 */
using UnityEngine;

namespace CALRIVAN.Generics
{
  public class Control<TModel, TView> : Control where TModel : Model where TView : View
  {
    public TModel Model;
    public TView View;

    protected override void Init()
    {
      base.Init();

      if (Model is null)
        Model = GetComponent<TModel>();

      if (View is null)
        View = GetComponent<TView>();

      if (Model != null)
        Model.Init();

      if (View != null)
        View.Init();
    }
  }
}
