/*
 * Builds and refreshes the list of heist objectives. InitObjectives clears old items but keeps the
 * two section headers. It then adds main objectives under one header and optional ones under the
 * other, each group sorted by order, and links every objective to its new list item.
 * UpdateObjectives asks each item to redraw, and it also runs whenever the list is enabled.
 */
using System;
using System.Collections.Generic;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;

namespace Agents.HeistMap.ObjectivesList
{
    public class ObjectivesListControl : ChildControl<HeistMapControl, Model, Model, View>
    {
        public Transform list;
        public ObjectivesListItemControl listItemPrefab;
        public Transform headerMainObjectives;
        public Transform headerOptionalbjectives;

        public List<ObjectivesListItemControl> objectiveListItems = new List<ObjectivesListItemControl>();

        private List<HeistObjective> _mainObjectives = new List<HeistObjective>();
        private List<HeistObjective> _optionalObjectives = new List<HeistObjective>();

        //the objective and the list item currently selected
        public Tuple<HeistObjective, ObjectivesListItemControl> selectedObjective;

        private void OnEnable()
        {
            // Items skip updates while they are inactive, so enabling the list re-applies every
            // item's state.
            UpdateObjectives();
        }

        public void InitObjectives(List<HeistObjective> objectives)
        {
            //destroy current objective control
            foreach (Transform item in list)
            {
                // The headers are reused, so they are skipped; Destroy takes effect at the end of
                // the frame, so old items still sit in the list while the new ones are
                // instantiated.
                if (item == headerMainObjectives || item == headerOptionalbjectives) continue;
                Destroy(item.gameObject);
            }
            objectiveListItems.Clear();

            // Only Main and Optional objectives are listed; objectives of any other kind, such as
            // None, are dropped.
            _mainObjectives = objectives.FindAll(o => o.kind == HeistObjectiveKind.Main);
            _mainObjectives.Sort((x,y) => x.order.CompareTo(y.order));
            // A header is only ever shown here, never hidden, so a header made active by an
            // earlier call stays active even if a later call has no objectives of that kind.
            if (_mainObjectives.Count > 0)
            {
                headerMainObjectives.SetParent(list, false);
                headerMainObjectives.gameObject.SetActive(true);
            
                foreach (var item in _mainObjectives)
                {
                    var newItem = Instantiate(listItemPrefab, list);
                    newItem.SetObjective(item);
                    // This back-link lets code that holds the objective reach its row in the list.
                    item.listItem = newItem;
                    objectiveListItems.Add(newItem);
                }
            }
            
            _optionalObjectives = objectives.FindAll(o => o.kind == HeistObjectiveKind.Optional);
            _optionalObjectives.Sort((x,y) => x.order.CompareTo(y.order));
            if (_optionalObjectives.Count > 0)
            {
                headerOptionalbjectives.SetParent(list, false);
                headerOptionalbjectives.gameObject.SetActive(true);
            
                foreach (var item in _optionalObjectives)
                {
                    var newItem = Instantiate(listItemPrefab, list);
                    newItem.SetObjective(item);
                    item.listItem = newItem;
                    objectiveListItems.Add(newItem);
                }
            }
        }

        public void UpdateObjectives()
        {
            foreach (var objectiveListItem in objectiveListItems)
            {
                objectiveListItem.UpdateObjective();
            }
        }
    }
}
