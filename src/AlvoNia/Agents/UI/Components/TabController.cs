/*
 * Switches between tabbed panels. Each TabItem ties a tag to its header animator, content roots,
 * scrollbar and header control. TabClicked hides the previously selected tab, shows the new one
 * and resets its scroll, and with a gamepad it moves selection to the tab's first selectable.
 * Listeners learn of each real change through OnTabClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlvoNia.Agents.UI.Components.Tabs;
using CALRIVAN.Generics;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoNia.Agents.UI.Components
{
    public class TabController : ChildControl<ScreenControl, Model, Model, View>
    {
        /// <summary>
        /// Hashed once so every SetBool call uses the same animator parameter id.
        /// </summary>
        static readonly int Selected = Animator.StringToHash("Selected");

        [Serializable]
        public class TabItem
        {
            public string tabTag;
            public Animator tabAnimator;
            public RectTransform tabContent;
            public RectTransform tabViewport;
            public RectTransform tabScrollContent;
            public Scrollbar scrollbar;
            public TabControl tabControl;
        }

        public List<TabItem> tabs;
        /// <summary>
        /// Null until the first successful TabClicked; it is not serialized, so it starts null on
        /// each load.
        /// </summary>
        [NonSerialized] public TabItem SelectedTab;
        
        public Action<string> OnTabClicked;

        void Awake()
        {
            base.Awake();
        }

        public void TabClicked(string tag)
        {
            var tab = tabs.Find(x => x.tabTag == tag);
            // Clicking the open tab does nothing. This check also returns when the tag is unknown
            // and nothing is selected yet, since both sides are then null.
            if (tab == SelectedTab)
            {
                return;
            }
            
            if (tab == null)
            {
                return;
            }

            if (SelectedTab != null)
            {
                // First deselect current gameobject - bug fix in case scrolling by mouse, no selected changed is
                // received so there is no deselection when content is disabled, reinserted and selected by gamepad
                if (SelectedTab.tabScrollContent != null && SelectedTab.tabScrollContent.GetComponentsInChildren<Selectable>().FirstOrDefault() != null)
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                }
                
                SelectedTab.tabAnimator.SetBool(Selected, false);
                if (SelectedTab.tabContent != null)
                {
                    SelectedTab.tabContent.gameObject.SetActive(false);
                }
                if (SelectedTab.tabScrollContent != null)
                {
                    SelectedTab.tabScrollContent.gameObject.SetActive(true);
                }
            }

            SelectedTab = tab;
            SelectedTab.tabAnimator.SetBool(Selected, true);
            if (SelectedTab.tabScrollContent != null)
            {
                SelectedTab.tabScrollContent.gameObject.SetActive(true);
            }

            if (SelectedTab.tabContent != null)
            {
                SelectedTab.tabContent.gameObject.SetActive(true);
            }

            if (SelectedTab.scrollbar != null)
            {
                // Reset on every switch so a tab never opens at the offset it was left at.
                SelectedTab.scrollbar.value = 1;
            }

            // With a gamepad, the first Selectable under the scroll content gets focus; if there
            // is none, selection is set to null.
            if (MainControl.IsGamepadOn() && SelectedTab.tabScrollContent != null)
            {
                var firstSelectable = SelectedTab.tabScrollContent.GetComponentsInChildren<Selectable>().FirstOrDefault();
                var firstSelectableGo = firstSelectable?.gameObject;
                RootControl.SetSelected(firstSelectableGo);
            }
            
            // Fires only after a real change, never for a repeated or unknown tag.
            OnTabClicked?.Invoke(tag);
        }

        public TabItem GetTab(string tag)
        {
            // Returns null when no tab has the tag.
            return tabs.Find(x => x.tabTag == tag);
        }
    }
}
