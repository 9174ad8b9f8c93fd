/*
 * Choice-graph node that drives an actor's animation. Process looks the actor up by id and either
 * sets a looping animation or plays a single one. It does not advance the graph.
 */
using Agents.HeistEvents.Choice;
using UnityEngine;
using Agents.HeistEvents.Dialogue.Actor;
using Logic.Graph.Points;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoiceActorAnimation : MultipleChoiceNode
    {
        public string actor;
        public string animation;
        public bool loop;
        
        public override void Process(ChoiceControl choiceControl)
        {
            var actorControl = choiceControl.ActorById(actor);

            if (loop)
            {
                actorControl.SetLoopAnimation(animation);
            }
            else
            {
                actorControl.PlaySingleAnimation(animation);
            }
        }

        public void Exit(ChoiceControl choiceControl)
        {
            var actorControl = choiceControl.ActorById(actor);
            
            // Only a single-shot animation is cleared on exit, so a looping one keeps running.
            if (!loop)
            {
                actorControl.ClearSingleAnimation();
            }
        }
    }
}
