/*
 * Builds the objectives panel from a list of nodes and manages which expanded row is open.
 * InitObjectives splits the nodes into primary and secondary groups and sorts each group by
 * objectiveOrder. For every node it instantiates one expanded and one collapsed row, which the
 * node receives through SetObjective. The panel's Animator Expanded bool holds whether the whole
 * list is shown expanded.
 */
using System;
using System.Collections.Generic;
using CALRIVAN.Generics;
using Agents.HeistEvents.Hacking.Nodes;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.HeistEvents.Hacking.ObjectivesList
{
    public class HackingObjectivesListControl : Control<CALRIVAN.Generics.Model, View>
    {
        public HackingObjectivesCollapsedListItemControl listItemPrefabCollapsed;
        public HorizontalLayoutGroup mainObjectivesCollapsed;
        public HorizontalLayoutGroup optionalObjectivesCollapsed;

        public HackingObjectivesExpandedListItemControl listItemPrefabExpanded;
        public Transform contentExpanded;
        public Transform headerMainObjectivesExpanded;
        public Transform headerOptionalObjectivesExpanded;

        private static readonly int Expanded = Animator.StringToHash("Expanded");

        public List<HackingObjectivesExpandedListItemControl> expandedItemControls = new List<HackingObjectivesExpandedListItemControl>();

        public List<HackingNodeControl> primaryObjectives;
        public List<HackingNodeControl> secondaryObjectives;

        public void InitObjectives(List<HackingNodeControl> objectives)
        {
            // FindAll builds a new list, so sorting leaves the caller's list untouched; List.Sort
            // is unstable, so nodes with equal objectiveOrder have no fixed order.
            primaryObjectives = objectives.FindAll(o => o.objectiveType == CALRIVAN.Serialization.ObjectiveType.Primary);
            primaryObjectives.Sort((x, y) => x.objectiveOrder.CompareTo(y.objectiveOrder));
            
            // A group with no nodes leaves its collapsed bar and expanded header in whatever state
            // they already had.
            if (primaryObjectives.Count > 0)
            {
                mainObjectivesCollapsed.gameObject.SetActive(true);
                // The header is moved into contentExpanded before its rows are instantiated, and
                // both steps append as the last child. The order is therefore primary header,
                // primary rows, secondary header, secondary rows.
                headerMainObjectivesExpanded.SetParent(contentExpanded, false);
                headerMainObjectivesExpanded.gameObject.SetActive(true);
                foreach (HackingNodeControl objective in primaryObjectives)
                {
                    var itemControlExpanded = Instantiate(listItemPrefabExpanded, contentExpanded);
                    var itemControlCollapsed = Instantiate(listItemPrefabCollapsed, mainObjectivesCollapsed.transform);
                    objective.SetObjective(itemControlExpanded, itemControlCollapsed);
                    itemControlExpanded.SetListControl(this);
                    // Only expanded rows are tracked, since only they take part in single-row
                    // expansion.
                    expandedItemControls.Add(itemControlExpanded);
                }
            }
            secondaryObjectives = objectives.FindAll(o => o.objectiveType == CALRIVAN.Serialization.ObjectiveType.Secondary);
            secondaryObjectives.Sort((x, y) => x.objectiveOrder.CompareTo(y.objectiveOrder));
            if (secondaryObjectives.Count > 0)
            {
                optionalObjectivesCollapsed.gameObject.SetActive(true);
                headerOptionalObjectivesExpanded.SetParent(contentExpanded, false);
                headerOptionalObjectivesExpanded.gameObject.SetActive(true);
                foreach (HackingNodeControl objective in secondaryObjectives)
                {
                    var itemControlExpanded = Instantiate(listItemPrefabExpanded, contentExpanded);
                    var itemControlCollapsed = Instantiate(listItemPrefabCollapsed, optionalObjectivesCollapsed.transform);
                    objective.SetObjective(itemControlExpanded, itemControlCollapsed);
                    itemControlExpanded.SetListControl(this);
                    expandedItemControls.Add(itemControlExpanded);
                }
            }
        }

        /// <summary>
        /// Flips the panel's Expanded bool on each call.
        /// </summary>
        public void Toggle()
        {
            GetComponent<Animator>().SetBool(Expanded, !GetComponent<Animator>().GetBool(Expanded));
        }

        /// <summary>
        /// Expands itemControl and collapses every other expanded row. Passing null collapses all
        /// rows; an item not in expandedItemControls is never activated.
        /// </summary>
        public void SetActive(HackingObjectivesExpandedListItemControl itemControl)
        {
            foreach (HackingObjectivesExpandedListItemControl item in expandedItemControls)
            {
                if (item.active && item != itemControl)
                {
                    item.SetActive(false);
                }
                if (item == itemControl)
                {
                    item.SetActive(true);
                }
            }
        }
    }
}
