/*
 * Shows one intermission objective. InitState builds the title and description translation ids
 * from the current intermission id and the objective id. UpdateState sets the Active animator flag
 * from the objective's progress state.
 */
using System;
using Agents.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.Common
{
    public class IntermissionObjectivesListItem : CALRIVAN.Generics.Control
    {
        public Nameplate title;
        public Translate description;
        public Toggle toggle;
        static readonly int Collapsed = Animator.StringToHash("Collapsed");
        static readonly int Active = Animator.StringToHash("Active");

        public void InitState(string objectiveId)
        {
            string currentIntermission = MainControl.currentProgress.currentIntermissionId;
            // For intermission x and objective y, the title id is
            // intermissions.x.objectives.y_title and the description id ends in y_description.
            title.translationId = "intermissions." + currentIntermission + ".objectives." + objectiveId + "_title";
            title.DoTranslate();
            description.id = "intermissions." + currentIntermission + ".objectives." + objectiveId + "_description";
            description.DoTranslate();
        }

        public void UpdateState(string currentState)
        {
            Animator animator = GetComponent<Animator>();
            // Both active and enabled light the item, and done dims it. Any other value, null
            // included, throws, so the progress state must hold one of these three.
            switch (currentState)
            {
                case "active":
                case "enabled":
                    animator.SetBool(Active, true);
                    break;
                case "done":
                    animator.SetBool(Active, false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(currentState), currentState, null);
            }

        }
    }
}
