/*
 * Keeps a list of objective items in step with the progress state each time the screen resumes,
 * and lets the whole list collapse or expand together. The objective ids come from a
 * semicolon-separated progress value. Items whose id is no longer listed are destroyed, items
 * still listed get their state refreshed, and new ids get a new item instantiated under the flow
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards;
using TMPro;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace Agents.Common
{
    public class IntermissionObjectivesList : CALRIVAN.Generics.Control
    {
        public FlowLayoutGroup layout;
        public IntermissionObjectivesListItem itemPrefab;
        public Dictionary<string, IntermissionObjectivesListItem> items = new();
        public Animator animator;
        static readonly int Collapsed = Animator.StringToHash("Collapsed");

        public override void OnResume(CALRIVAN.Generics.ScreenControl.ScreenResult result = null)
        {
            base.OnResume(result);
            string rawObjectivesIds = MainControl.ProgressState(Constants.StateObjectives);
            // A zero-length value gives no objectives, because Split would otherwise return a
            // single empty id. For example, "a;b" gives two ids.
            string[] objectives = rawObjectivesIds.Length > 0 ? rawObjectivesIds.Split(";") : Array.Empty<string>();

            // The loop runs over a copy of the keys because entries are removed inside it.
            foreach (string currentKey in items.Keys.ToList())
            {
                if (objectives.Contains(currentKey))
                {
                    string currentId = Constants.StateObjectivePrefix + "::" + currentKey;
                    string currentState = MainControl.ProgressState(currentId);
                    items[currentKey].UpdateState(currentState);
                }
                else
                {
                    Destroy(items[currentKey].gameObject);
                    items.Remove(currentKey);
                }
            }

            foreach (string newKey in objectives)
            {
                // Ids that already have an item were refreshed in the first loop, so only new ids
                // are built here. A repeated id in the string makes only one item.
                if (!items.ContainsKey(newKey))
                {
                    string newId = Constants.StateObjectivePrefix + "::" + newKey;
                    string newState = MainControl.ProgressState(newId);
                    IntermissionObjectivesListItem newItem = Instantiate(itemPrefab, layout.transform);
                    newItem.InitState(newKey);
                    newItem.UpdateState(newState);
                    items[newKey] = newItem;
                }
            }
        }

        public void Toggle()
        {
            // The list's own Collapsed flag decides the new value. Each item's animator is set to
            // that same value rather than flipped on its own, so the items cannot drift out of
            // step with the list.
            bool collapsed = !animator.GetBool(Collapsed);
            animator.SetBool(Collapsed, collapsed);
            foreach (KeyValuePair<string, IntermissionObjectivesListItem> kvp in items)
            {
                kvp.Value.GetComponent<Animator>().SetBool(Collapsed, collapsed);
            }
        }
    }
}
