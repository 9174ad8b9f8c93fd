/*
 * Compact objective entry with a checkbox and a tooltip. InitObjective binds the node and the
 * tooltip's translation ids, and SetCaptured swaps the checkbox to its checked sprite.
 */
using Agents.HeistEvents.Hacking.Nodes;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.UI;
using VisualMockup;

namespace Agents.HeistEvents.Hacking.ObjectivesList
{
    public class HackingObjectivesCollapsedListItemControl : Control
    {
        public TooltipControl tooltip;
        public Image checkboxImage;
        public Sprite emptySprite;
        public Sprite checkedSprite;

        public HackingNodeControl nodeControl;
        
        /// <summary>
        /// Both ids are set before DoTranslate, so the tooltip translates title and body together.
        /// </summary>
        public void InitObjective(HackingNodeControl node, string titleText, string descriptionText)
        {
            nodeControl = node;

            tooltip.titleTranslationId = titleText;
            tooltip.bodyTranslationId = descriptionText;
            tooltip.DoTranslate();
        }

        public void SetCaptured()
        {
            checkboxImage.sprite = checkedSprite;
        }
    }
}
