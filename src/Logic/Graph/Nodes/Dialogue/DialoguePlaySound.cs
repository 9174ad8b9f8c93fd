/*
 * Dialogue node that starts a voiceover FMOD event for the current dialogue and stops it with
 * fade-out on Exit.
 */
using Agents.HeistEvents.Dialogue;
using UnityEngine;
using FMOD;
using FMOD.Studio;

namespace Logic.Graph.Nodes.Dialogue
{
    public class DialoguePlaySound : DialogueNode
    {
        public string eventId;
        
        private EventInstance _currentAudio;
        
        public override void Process(DialogueControl dialogue)
        {
            // For example, dialogue id intro and eventId line1 give
            // event:/Voiceover/Dialogues/intro/line1.
            _currentAudio = dialogue.CreateAudioInstance($"event:/Voiceover/Dialogues/{dialogue.dialogueId}/{eventId}");
            _currentAudio.start();
        }

        public void Exit(DialogueControl dialogue)
        {
            _currentAudio.stop(STOP_MODE.ALLOWFADEOUT);
        }
    }
}
