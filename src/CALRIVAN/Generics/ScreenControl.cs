/*
 * Base for full screens and their lifecycle. OnOpen, OnPause, OnResume and OnClose set the screen
 * state and pass the call to every child Control below the screen. Pausing disables the enabled
 * selectables and unsubscribes from control-scheme changes. Resuming re-enables exactly those
 * selectables, subscribes again and restores the UI selection for the current scheme. While
 * resumed, Update tracks lastSelected, which is later reused as the gamepad selection.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CALRIVAN.Generics
{
  public abstract class ScreenControl : Control
  {
    public delegate void DebugPreloadCallback();

    /// <summary>
    /// Only in Resumed do SetSelected and Update touch the event system's selection.
    /// </summary>
    public enum State
    {
      Init = 0,
      Open,
      Resumed,
      Paused,
      Closed
    }

    public class ScreenResult
    {
    }

    public State state;

    public GameObject initSelection;

    public Canvas UI;
    public CanvasGroup UIGroup;

    public AlvoNia.GamepadLayout gamepadLayout;
    public GameObject lastSelected;

    /// <summary>
    /// Holds the selectables disabled by the last OnPause, so OnResume re-enables only those and
    /// leaves already disabled ones as they were.
    /// </summary>
    private Selectable[] _onPauseSelectables = new Selectable[0];
    public bool OverrideEscape;
    public bool DisablePixelPerfect;

    protected override void Init()
    {
      base.Init();
      state = State.Init;
      ResolutionModifier();
    }

    public virtual void DebugPreload(DebugPreloadCallback callback)
    {
      callback?.Invoke();
    }

    /// <summary>
    /// Sets the canvas reference size per aspect ratio: 16:10 gives 1920x1200 and 16:9 gives
    /// 1920x1080. Any other ratio leaves sizeDelta unchanged.
    /// </summary>
    public virtual void ResolutionModifier()
    {
      var rect = this.UI.transform as RectTransform;

      switch (MainControl.Configuration.screenAspectRatio)
      {
        case Config.AspectRatio.ratio_16_10:
          rect.sizeDelta = new Vector2(1920, 1200);
          break;
        case Config.AspectRatio.ratio_16_9:
          rect.sizeDelta = new Vector2(1920, 1080);
          break;
      }
    }

    public override void OnOpen()
    {
      state = State.Open;
      // GetComponentsInChildren includes this object's own components, so the screen skips itself
      // to avoid calling its own override again without end.
      foreach (var control in GetComponentsInChildren<Control>())
      {
        if (control == this) continue;
        control.OnOpen();
      }
    }

    public override void OnClose()
    {
      state = State.Closed;
      foreach (var control in GetComponentsInChildren<Control>())
      {
        if (control == this) continue;
        control.OnClose();
      }
    }

    public override void OnPause()
    {
      // Pairs with the subscription in OnResume, so only a resumed screen reacts to control-scheme
      // changes.
      MainControl.MainPlayerInput().onControlsChanged -= PlayerInputInit;

      state = State.Paused;

      // get all the active selectable's and disable them
      _onPauseSelectables =
        GetComponentsInChildren<Selectable>()
          .Where(selectable => selectable.enabled)
          .ToArray();

      foreach (var selectable in _onPauseSelectables)
      {
        selectable.enabled = false;
      }

      foreach (var control in GetComponentsInChildren<Control>())
      {
        if (control == this) continue;
        control.OnPause();
      }
    }

    public override void OnResume(ScreenResult result = null)
    {
      MainControl.MainPlayerInput().onControlsChanged += PlayerInputInit;

      // re-enable the selectables disabled on pause
      foreach (var selectable in _onPauseSelectables)
      {
        selectable.enabled = true;
      }

      // Applies the current scheme at once instead of waiting for the next scheme change.
      PlayerInputInit(MainControl.MainPlayerInput());

      state = State.Resumed;
      foreach (var control in GetComponentsInChildren<Control>())
      {
        if (control == this) continue;
        control.OnResume();
      }

      // set scroll sensitivity
      foreach (ScrollRect child in this.GetComponentsInChildren<ScrollRect>())
      {
        // Every scroll rect under the screen takes the configured sensitivity and clamped
        // movement, applied again on each resume.
        child.scrollSensitivity = MainControl.Configuration.data.scrollSensitivity;
        child.movementType = ScrollRect.MovementType.Clamped;
      }
    }

    public void SetSelected(GameObject gameObject)
    {
      lastSelected = gameObject;
      // Outside Resumed the choice is only remembered. It is applied when PlayerInputInit runs on
      // the next resume under a gamepad.
      if (state == State.Resumed)
      {
        var name = gameObject != null ? gameObject.name : "null";
        Debug.Log("Selection set to " + name);
        EventSystem.current.SetSelectedGameObject(gameObject);
      }
    }

    public void OpenHub()
    {
      MainControl.EntryHub();
    }

    protected virtual void PlayerInputInit(PlayerInput playerInput)
    {
      // Gamepad selects lastSelected, falling back to initSelection; keyboard and mouse clear the
      // selection; other scheme names do nothing.
      switch (playerInput.currentControlScheme)
      {
        case "Gamepad":
        {
          var selectedGameObject = GetInitSelection();
          if (selectedGameObject != null)
            MainControl.GetComponent<EventSystem>().SetSelectedGameObject(selectedGameObject);
          break;
        }

        case "Keyboard&Mouse":
          MainControl.GetComponent<EventSystem>().SetSelectedGameObject(null);
          break;
        default:
          break;
      }
    }

    public virtual GameObject GetInitSelection()
    {
      if (lastSelected != null)
        return lastSelected;

      return initSelection;
    }

    public virtual void Update()
    {
      // Copies any selection change made by navigation or clicks into lastSelected, so a later
      // pause and resume restores it.
      if (state == State.Resumed && lastSelected != EventSystem.current.currentSelectedGameObject)
      {
        lastSelected = EventSystem.current.currentSelectedGameObject;
        Debug.Log("Selection changed to " +
                  (lastSelected != null
                    ? lastSelected.name
                    : "null"));
      }
    }

    public void OnEnable()
    {
    }

    public void OnDisable()
    {
    }

    public void DismissHelperScreen()
    {
      MainControl.DismissHelperScreen(null, true);
    }
  }

  /// <summary>
  /// Typed screen variant with the same Model and View lookup as Control&lt;TModel, TView&gt;, but
  /// its properties have private setters, so only this Init assigns them.
  /// </summary>
  public abstract class ScreenControl<TModel, TView> : ScreenControl
    where TModel : Model
    where TView : View
  {
    public TModel Model { get; private set; }
    public TView View { get; private set; }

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
