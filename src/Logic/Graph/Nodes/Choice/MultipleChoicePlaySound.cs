/*
 * Choice-graph node that starts an FMOD event under the current choice's path on Process and stops
 * it with fade-out on Exit.
 */
using Agents.HeistEvents.Choice;
using FMOD.Studio;

namespace Logic.Graph.Nodes.Choice
{
    public class MultipleChoicePlaySound : MultipleChoiceNode
    {
        public string eventId;

        private EventInstance _currentAudio;
        
        public override void Process(ChoiceControl choiceControl)
        {
            // For example, choice id bank and eventId alarm give the path
            // event:/Choices/bank/alarm.
            _currentAudio = choiceControl.CreateAudioInstance($"event:/Choices/{choiceControl.ChoiceId()}/{eventId}");
            _currentAudio.start();
        }

        public void Exit(ChoiceControl choiceControl)
        {
            _currentAudio.stop(STOP_MODE.ALLOWFADEOUT);
        }
    }
}
