/*
 * Base view for a hacking node that draws its state, strength, virus slot and objective marker. It
 * also previews how a pending action would change the node. UpdateState compares the current and
 * preview Stats, toggles icons and text, and pushes the current stats into the node's tooltip. The
 * Set methods drive animator flags for selection, hover and selectability through hashed parameter
 * ids that are computed once.
 */
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Cards;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.HeistEvents.Hacking.Nodes
{
  public abstract class HackingNodeView : View<HackingNodeControl>
  {
    private static readonly int Selected = Animator.StringToHash("Selected");
    private static readonly int Selectable = Animator.StringToHash("Selectable");
    private static readonly int Hovered = Animator.StringToHash("Hovered");
    private static readonly int Shown = Animator.StringToHash("Shown");
    
    public Animator iconAnimator;
    public Animator hoverAnimator;

    public Image stateImage;
    public TextMeshProUGUI strengthTMP;
    
    public Image stateAdditionalImage;
    
    public Image virusImage;

    public Sprite virusEmptyIcon;
    public Sprite virusInstalledIcon;
    
    public Image objectiveIcon;

    public Sprite objectiveIconPrimary;
    public Sprite objectiveIconSecondary;

    public GameObject previewStateGameObject;
    public Image previewIconImage;
    public TMP_Text previewStrengthTMP;
    public Sprite previewStrengthIcon;
    public Sprite previewDestroyedIcon;
    public Sprite previewCapturedIcon;
    public Sprite previewInaccessibleIcon;
    public Sprite previewVirusIcon;
    
    public virtual void UpdateState(bool preview, Stats currentStats, Stats previewStats)
    {
      if (strengthTMP != null)
      {
        strengthTMP.text = currentStats.strength.ToString();  
      }
      
      // Fires an animator trigger named after the state, such as Captured, so the controller needs
      // one trigger per state name.
      iconAnimator.SetTrigger(currentStats.state.ToString());
      // In this method the tooltip is refreshed from the current stats only, not from the preview.
      Control.tooltip.UpdateStrength(currentStats.strength);
      Control.tooltip.UpdateState(currentStats);

      stateAdditionalImage.gameObject.SetActive(currentStats.additional);

      // Invisible nodes show no preview, even while one is requested.
      var showPreview = preview && currentStats.state != HackingNodeState.Invisible;

      if (showPreview)
      {
        // Preview icons change only when the strength differs. With equal strength, the preview
        // container is shown with whatever icon state it already had.
        if (currentStats.strength != previewStats.strength)
        {
          var show = true;
          var onlyStrength = false;
          // Example: with current 3 and preview 1, both Interactive, it shows the strength icon
          // with 1 and hides the live number and state icon. A Captured preview shows the captured
          // icon without a number. An Invisible preview hides the preview icon and leaves the live
          // display as it is. Unlisted states throw.
          switch (previewStats.state)
          {
            case HackingNodeState.Noninteractive:
            case HackingNodeState.Interactive:
              onlyStrength = true;
              break;
            case HackingNodeState.Captured:
              previewIconImage.sprite = previewCapturedIcon;
              break;
            case HackingNodeState.Destroyed:
              previewIconImage.sprite = previewDestroyedIcon;
              break;
            case HackingNodeState.Invisible:
              show = false;
              break;
            case HackingNodeState.Inaccessible:
              previewIconImage.sprite = previewInaccessibleIcon;
              break;
            default:
              throw new System.ArgumentOutOfRangeException();
          }

          if (onlyStrength)
          {
            previewIconImage.sprite = previewStrengthIcon;
          }

          previewStrengthTMP.text = previewStats.strength.ToString();
          // The preview number appears only for changes to strength alone; every other outcome
          // shows just its icon.
          previewStrengthTMP.gameObject.SetActive(onlyStrength);
            
          previewIconImage.gameObject.SetActive(show);
          
          // The live number and icon are hidden so the preview icon takes their place.
          if (show)
          {
            strengthTMP.gameObject.SetActive(false);
            stateImage.gameObject.SetActive(false);
          }
        }

        previewStateGameObject.SetActive(true);
      }
      else
      {
        // Leaving preview mode clears both preview elements and rebuilds the live display from the
        // current state.
        previewIconImage.gameObject.SetActive(false);
        previewStrengthTMP.gameObject.SetActive(false);
        
        previewStateGameObject.SetActive(false);

        // Interactive and Noninteractive show the strength icon with the number. Captured,
        // Destroyed and Inaccessible show their own icon in their own colour without the number.
        // Invisible shows neither.
        switch (currentStats.state)
        {
          case HackingNodeState.Noninteractive:
            stateImage.color = Constants.HackingNodeColorStrength;
            stateImage.sprite = previewStrengthIcon;
            stateImage.gameObject.SetActive(true);
            strengthTMP.gameObject.SetActive(true);
            break;
          case HackingNodeState.Interactive:
            stateImage.color = Constants.HackingNodeColorStrength;
            stateImage.sprite = previewStrengthIcon;
            stateImage.gameObject.SetActive(true);
            strengthTMP.gameObject.SetActive(true);
            break;
          case HackingNodeState.Captured:
            stateImage.color = Constants.HackingNodeColorCaptured;
            stateImage.sprite = previewCapturedIcon;
            stateImage.gameObject.SetActive(true);
            strengthTMP.gameObject.SetActive(false);
            break;
          case HackingNodeState.Destroyed:
            stateImage.color = Constants.HackingNodeColorDestroyed;
            stateImage.sprite = previewDestroyedIcon;
            stateImage.gameObject.SetActive(true);
            strengthTMP.gameObject.SetActive(false);
            break;
          case HackingNodeState.Invisible:
            stateImage.gameObject.SetActive(false);
            strengthTMP.gameObject.SetActive(false);
            break;
          case HackingNodeState.Inaccessible:
            stateImage.color = Constants.HackingNodeColorInaccessible;
            stateImage.sprite = previewInaccessibleIcon;
            stateImage.gameObject.SetActive(true);
            strengthTMP.gameObject.SetActive(false);
            break;
          default:
            throw new System.ArgumentOutOfRangeException();
        }
      }

      // A virus that the preview would newly install gets the preview virus icon in white.
      // Otherwise the current virus state picks the installed or the empty icon.
      if (showPreview && !currentStats.HasVirus() && previewStats.HasVirus())
      {
        virusImage.sprite = previewVirusIcon;
        virusImage.color = Color.white;

        virusImage.gameObject.SetActive(true);
      }
      else
      {
        virusImage.sprite = currentStats.HasVirus() ? virusInstalledIcon : virusEmptyIcon;
        // Without a virus, the empty icon is tinted with the virus constant colour instead of
        // white.
        virusImage.color = currentStats.HasVirus() ? Color.white : Constants.HackingNodeColorVirus;
      }

      // Final virus visibility depends only on the current state and overrides the activation
      // above. Captured, Destroyed and Invisible hide it.
      var showVirus = currentStats.state switch
      {
        HackingNodeState.Interactive => true,
        HackingNodeState.Noninteractive => true,
        HackingNodeState.Inaccessible => true,
        _ => false
      };
      
      virusImage.gameObject.SetActive(showVirus);
    }

    public void SetSelectable(bool selectable)
    {
      iconAnimator.SetBool(Selectable, selectable);
    }

    /// <summary>
    /// SetSelected and SetHover both write the hover animator's Shown flag, so whichever runs last
    /// decides it.
    /// </summary>
    public void SetSelected(bool selected)
    {
      hoverAnimator.SetBool(Shown, selected);
      iconAnimator.SetBool(Selected, selected);
    }

    public void SetObjective(ObjectiveType objectiveType)
    {
      // None hides the icon and leaves its sprite unchanged; Primary and Secondary swap the
      // sprite.
      objectiveIcon.gameObject.SetActive(objectiveType != ObjectiveType.None);

      switch (objectiveType)
      {
        case ObjectiveType.Primary:
          objectiveIcon.sprite = objectiveIconPrimary;
          break;
        case ObjectiveType.Secondary:
          objectiveIcon.sprite = objectiveIconSecondary;
          break;
      }
    }

    public void SetHover(bool hoverState)
    {
      hoverAnimator.SetBool(Shown, hoverState);
      iconAnimator.SetBool(Hovered, hoverState);
    }
  }
}
