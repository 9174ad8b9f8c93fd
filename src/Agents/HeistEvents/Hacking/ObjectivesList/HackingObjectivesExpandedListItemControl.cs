/*
 * Expanded objective row that shows a node's title, description and loot. It drives its expanded
 * (active) and hovered states through Animator bools. The list control creates the rows and routes
 * clicks so that one row is expanded at a time. Capturing the node switches to the dark title,
 * recolours the description and makes the loot fully visible.
 */
using Agents.HeistEvents.Hacking.Nodes;
using Agents.Misc;
using Agents.UI.Components;
using CALRIVAN.Generics;
using static Logic.Loot;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Agents.HeistEvents.Hacking.ObjectivesList
{
    public class HackingObjectivesExpandedListItemControl : Control, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public bool active;
        public bool hovered;

        public Nameplate title;
        public Nameplate titleDark;
        public Sprite completedSprite;
        public Image checkImg;
        public Translate description;
        public Color descriptionCompletedColor;

        public HackingNodeControl nodeControl;

        public LootItemList lootItemList;
        public Transform lootItems;

        private HackingObjectivesListControl _listControl;

        /// <summary>
        /// Animator parameter ids are hashed once and shared by every row.
        /// </summary>
        private static readonly int Expanded = Animator.StringToHash("Expanded");
        private static readonly int Hovered = Animator.StringToHash("Hovered");

        public void InitObjective(HackingNodeControl node, string titleText, string descriptionText)
        {
            nodeControl = node;
            
            title.SetTextId(titleText);
            titleDark.SetTextId(titleText);
            description.SetTextId(descriptionText);
            title.gameObject.SetActive(true);
            titleDark.gameObject.SetActive(false);
            // For hidden loot, a single Unknown placeholder is instantiated instead of the real
            // items. SetCaptured later removes child 0 of lootItems, expecting that placeholder to
            // be the first child.
            if (node.unknownLoot)
            {
                var unknownLootItem = Instantiate(lootItemList.Get(LootType.Unknown, true), lootItems);
                unknownLootItem.SetValue(LootType.Unknown, "");
            }
            else
            {
                GenerateLoot();
            }
        }
        
        /// <summary>
        /// Re-applies the expanded state from the node's selected flag each time the row is
        /// enabled. Rows enabled before InitObjective have no node yet and skip this step.
        /// </summary>
        private void OnEnable()
        {        
            if (nodeControl != null)
            {
                SetActive(nodeControl.selected);
            }
        }

        public void SetCaptured()
        {
            checkImg.sprite = completedSprite;
            description.GetComponent<TMP_Text>().color = descriptionCompletedColor;
            title.gameObject.SetActive(false);
            titleDark.gameObject.SetActive(true);

            lootItems.GetComponent<CanvasGroup>().alpha = 1f;

            // Replaces the placeholder with the node's real loot entries.
            if (nodeControl.unknownLoot)
            {
                Destroy(lootItems.GetChild(0).gameObject);
                GenerateLoot();
            }
        }

        private void GenerateLoot()
        {
            foreach (var lootItem in nodeControl.loot)
            {
                var lootItem2 = Instantiate(lootItemList.Get(lootItem.lootType, lootItem.lootPositive), lootItems);
                lootItem2.SetValue(lootItem.lootType, lootItem.lootValue);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            SetHovered(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetHovered(false);
        }

        public void SetActive(bool state)
        {
            active = state;
            GetComponent<Animator>().SetBool(Expanded, state);
        }

        public void SetHovered(bool state)
        {
            hovered = state;
            GetComponent<Animator>().SetBool(Hovered, state);
        }

        /// <summary>
        /// Clicking an expanded row collapses it through SetActive(null); clicking a collapsed row
        /// expands it and collapses the others. active is read after the list has updated it, so
        /// the view centres on the node only when this row ends up expanded. SetListControl must
        /// have run before any click.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            _listControl.SetActive(active ? null : this);
            if (active)
                nodeControl.CenterView();
        }

        public void SetListControl(HackingObjectivesListControl listControl)
        {
            _listControl = listControl;
        }
    }
}
