/*
 * Dialogue-graph step that looks up an actor by id and either sets a looping animation or plays a
 * one-off animation on it; Exit undoes only the one-off case. Process does not move the dialogue
 * on to another node.
 */
using Agents.HeistEvents.Dialogue;
using Agents.HeistEvents.Dialogue.Actor;
using Agents.Main;
using CALRIVAN.Serialization;
using Logic.Graph.Points;
using Newtonsoft.Json;
using UnityEngine;
using OutPoint = Logic.Graph.Points.OutPoint;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialogueActorAnimation : DialogueNode
    {
        public string actor;
        public string animation;
        public bool loop;

        public override void Process(DialogueControl dialogue)
        {
            ActorControl actorControl = dialogue.ActorById(actor);
            if (loop)
            {
                actorControl.SetLoopAnimation(animation);
            }
            else
            {
                actorControl.PlaySingleAnimation(animation);
            }
        }

        public void Exit(DialogueControl dialogue)
        {
            ActorControl actorControl = dialogue.ActorById(actor);
            // A looping animation is left running on exit; only a single-shot animation is
            // cleared.
            if (!loop)
            {
                actorControl.ClearSingleAnimation();
            }
        }
    }
}
