/*
 * Hover tooltip for a hacking node that turns the node's Stats into localized labels, icons and
 * effect lines. UpdateState chooses texts, colours and visibility from the state, virus id,
 * additional flag and active Heimdall effects. UpdateStrength sets the strength number on its own,
 * so callers refresh both. Translation ids are built from fixed prefixes and id fragments set in
 * the inspector.
 */
using Agents.UI.Components;
using AlvoNia.Agents.HeistEvents.Hacking.Nodes;
using Agents.HeistEvents.Hacking.Nodes.Effects;
using Cards;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.HeistEvents.Hacking.Nodes
{
  public class HackingNodeTooltip : CALRIVAN.Generics.Control
  {
    /// <summary>
    /// Id fragments that are added to the hacking labels prefix when the node is visible.
    /// </summary>
    [Header("Title and subtitle fields")]
    public string nodeTitleTranslationId;
    public string nodeSubtitleTranslationId;
    public string nodeDescriptionTranslationId;
    public Translate nodeTitleTranslate;
    public Translate nodeSubtitleTranslate;
    public GameObject nodeSubtitleGameObject;
    public Translate nodeDescriptionTranslate;

    [Header("State fields")]
    public Translate nodeStateTranslate;
    public TMP_Text nodeStrength;
    public GameObject nodeStrengthGameObject;
    public Image nodeStateAdditionalImage;

    /// <summary>
    /// UpdateState overwrites this from the stats, so any inspector value is replaced at the first
    /// update.
    /// </summary>
    [Header("Virus fields")]
    public string virusId;
    public GameObject virusInfo;
    public Translate virusInfoNameTranslate;
    public Translate virusInfoDescriptionTranslate;
    public GameObject virusEmpty;

    [Header("Another")]

    public Animator tooltipAnimator;

    /// <summary>
    /// Icon sprites for the four non-interactive states; Interactive and Noninteractive hide the
    /// icon.
    /// </summary>
    public Image stateIcon;
    public Sprite capturedSprite;
    public Sprite destroyedSprite;
    public Sprite inaccessibleSprite;
    public Sprite invisibleSprite;

    public GameObject effectsList;
    public Translate heimdallEffectStrengthTranslate;
    public Translate heimdallAdditionalEffectStrengthTranslate;

    /// <summary>
    /// When a Canvas is present, it is forced to sort at order 10000 so the tooltip draws above
    /// canvases with lower orders. Without a Canvas, only the animator flag changes.
    /// </summary>
    public void OnHover(bool hover)
    {
      var canvas = GetComponent<Canvas>();
      if (canvas != null)
      {
        canvas.overrideSorting = true;
        canvas.sortingOrder = 10000;
      }

      tooltipAnimator.SetBool("Hovered", hover);
    }

    public void UpdateState(Stats stats)
    {
      var state = stats.state;
      // This is stored before the text setup below because SetVisibleTexts reads the field to
      // build the virus name and description ids.
      virusId = stats.virusId;
      var additional = stats.additional;
      
      // The enum name goes into the key in lower case, so Captured becomes ...state--captured.
      // Renaming a state value changes the key it looks up.
      nodeStateTranslate.SetTextId($"ui.hacking.labels.node__tooltip__state--{state.ToString().ToLower()}");

      // True for every state except Interactive and Noninteractive. In those four states, the
      // virus section, description and strength are hidden below. Unlisted enum values throw.
      var invisibleNode = state switch
      {
        HackingNodeState.Noninteractive => false,
        HackingNodeState.Interactive => false,
        HackingNodeState.Captured => true,
        HackingNodeState.Destroyed => true,
        HackingNodeState.Inaccessible => true,
        HackingNodeState.Invisible => true,
        _ => throw new System.ArgumentOutOfRangeException(nameof(state), state, null)
      };

      // Invisible nodes get a placeholder title and description and a hidden subtitle instead of
      // their real texts.
      if (state == HackingNodeState.Invisible)
      {
        SetInvisibleTexts();
      }
      else
      {
        SetVisibleTexts();
      }

      var virusInstalled = !string.IsNullOrEmpty(virusId);

      // In the first two states exactly one of the installed and empty virus panels shows, and in
      // the other states neither does.
      virusInfo.SetActive(!invisibleNode && virusInstalled);
      virusEmpty.SetActive(!invisibleNode && !virusInstalled);
      nodeDescriptionTranslate.gameObject.SetActive(!invisibleNode);
      nodeStrengthGameObject.SetActive(!invisibleNode);
      nodeStateAdditionalImage.gameObject.SetActive(additional);

      var nodeStateTMP = nodeStateTranslate.GetComponent<TMP_Text>();
      nodeStateTMP.color = state switch
      {
        HackingNodeState.Noninteractive => Constants.HackingNodeColorNoninteractive,
        HackingNodeState.Interactive => Constants.HackingNodeColorInteractive,
        HackingNodeState.Inaccessible => Constants.HackingNodeColorInaccessible,
        HackingNodeState.Captured => Constants.HackingNodeColorCaptured,
        HackingNodeState.Destroyed => Constants.HackingNodeColorDestroyed,
        HackingNodeState.Invisible => Constants.HackingNodeColorInvisible,
        _ => throw new System.ArgumentOutOfRangeException(nameof(state), state, null)
      };

      switch (state)
      {
        case HackingNodeState.Noninteractive:
        case HackingNodeState.Interactive:
          stateIcon.sprite = null;
          stateIcon.gameObject.SetActive(false);
          break;
        case HackingNodeState.Inaccessible:
          stateIcon.sprite = inaccessibleSprite;
          stateIcon.gameObject.SetActive(true);
          break;
        case HackingNodeState.Captured:
          stateIcon.sprite = capturedSprite;
          stateIcon.gameObject.SetActive(true);
          break;
        case HackingNodeState.Destroyed:
          stateIcon.sprite = destroyedSprite;
          stateIcon.gameObject.SetActive(true);
          break;
        case HackingNodeState.Invisible:
          stateIcon.sprite = invisibleSprite;
          stateIcon.gameObject.SetActive(true);
          break;
        default:
          throw new System.ArgumentOutOfRangeException(nameof(state), state, null);
      }

      // The flags start as false, so the effect lines and the list stay hidden when no active
      // Heimdall effect is applied, including when the list is empty.
      var hasEffects = false;
      var hasHeimdall = false;
      var hasHeimdallAdditional = false;

      foreach (var effect in stats.appliedEffects)
      {
        if (effect is HeimdallEffect heimdallEffect && effect.active)
        {
          hasEffects = true;
          // If several active effects of the same Heimdall kind are present, the value of the last
          // one in the list is the one shown.
          heimdallEffectStrengthTranslate.variables["strength"] = heimdallEffect.strengthModifier.ToString();
          heimdallEffectStrengthTranslate.SetTextId($"ui.hacking.labels.node__tooltip__effect__heimdall");
          hasHeimdall = true;
        } else if (effect is HeimdallAdditionalEffect additionalEffect && effect.active)
        {
          hasEffects = true;
          heimdallAdditionalEffectStrengthTranslate.variables["strength"] = additionalEffect.strengthModifier.ToString();
          heimdallAdditionalEffectStrengthTranslate.SetTextId($"ui.hacking.labels.node__tooltip__effect__heimdall-additional");
          hasHeimdallAdditional = true;
        }
      }

      heimdallEffectStrengthTranslate.gameObject.SetActive(hasHeimdall);
      heimdallAdditionalEffectStrengthTranslate.gameObject.SetActive(hasHeimdallAdditional);
      effectsList.SetActive(hasEffects);
    }

    public void UpdateStrength(int strength)
    {
      nodeStrength.text = strength.ToString();
    }

    private void SetVisibleTexts()
    {
      nodeTitleTranslate.SetTextId($"ui.hacking.labels.{nodeTitleTranslationId}");
      nodeDescriptionTranslate.SetTextId($"ui.hacking.labels.{nodeDescriptionTranslationId}");

      // When the fragment is empty, the subtitle object keeps its current active state.
      if (!string.IsNullOrEmpty(nodeSubtitleTranslationId))
      {
        nodeSubtitleTranslate.SetTextId($"ui.hacking.labels.{nodeSubtitleTranslationId}");
        nodeSubtitleGameObject.SetActive(true);
      }

      // Virus texts are set only when an id exists; with no id, UpdateState hides the virus panel.
      if (!string.IsNullOrEmpty(virusId))
      {
        virusInfoNameTranslate.SetTextId($"ui.hacking.labels.virus__name--{virusId}");
        virusInfoDescriptionTranslate.SetTextId($"ui.hacking.labels.virus__description--{virusId}");
      }
    }

    private void SetInvisibleTexts()
    {
      nodeTitleTranslate.SetTextId("ui.hacking.labels.node__tooltip__title--invisible");
      nodeDescriptionTranslate.SetTextId("ui.hacking.labels.node__tooltip__description--invisible");
      nodeSubtitleGameObject.SetActive(false);
    }
  }
}
