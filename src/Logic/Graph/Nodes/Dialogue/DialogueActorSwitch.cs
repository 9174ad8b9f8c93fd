/*
 * Dialogue-graph step that swaps which actor stands on one side: it hides the actor currently
 * there, optionally shows another on the same side, then follows the first output.
 */
using System.Linq;
using Agents.HeistEvents.Dialogue;
using Agents.HeistEvents.Dialogue.Actor;
using Agents.Main;
using CALRIVAN.Serialization;
using Logic.Graph.Nodes.Common;
using Logic.Graph.Points;
using Newtonsoft.Json;
using UnityEngine;
using OutPoint = Logic.Graph.Points.OutPoint;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialogueActorSwitch : DialogueNode
    {
        public ActorSide side;
        public string toActor;
        
        public override void Process(DialogueControl dialogue)
        {
            // Only the first actor that is active and on this side is hidden; inactive actors on
            // the side are ignored, and a side with no such actor skips the hide.
            ActorControl actorControl = dialogue.actors.FirstOrDefault(actor => actor.gameObject.activeSelf && actor.currentSide == this.side);
            if (actorControl != null)
            {
                dialogue.HideActor(actorControl);
            }
            
            // A null or empty toActor leaves the side empty after the hide.
            if (toActor is {Length: > 0})
            {
                ActorControl toActorControl = dialogue.ActorById(toActor);
                dialogue.ShowActor(toActorControl, side);
            }

            dialogue.MoveToNode(OutPoints[0] as OutPoint);
        }
    }
}
