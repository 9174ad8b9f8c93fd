/*
 * Defines the abstract base for the graph's node types, which are stored with XmlSerializer. The
 * XmlInclude attributes name the concrete node classes, so a field or list typed as Node can be
 * written and read back as its real type. Each node carries an id, a name, and lists of incoming
 * and outgoing connection points. Init must be called with the MainControl before subclass code
 * relies on the protected mainControl field.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Logic.Graph.Nodes.Choice;
using Logic.Graph.Nodes.Dialogue;
using Logic.Graph.Nodes.Progress;
using Agents.Main;

namespace Logic.Graph {
  // XmlSerializer accepts a derived type in a place declared as Node only if that type is listed
  // here. A node class left out of this list makes serialization throw an
  // InvalidOperationException.
  [Serializable]
  [XmlInclude(typeof(ProgressInit))]
  [XmlInclude(typeof(ProgressEnd))]
  [XmlInclude(typeof(ProgressEvent))]
  [XmlInclude(typeof(ProgressHeist))]
  [XmlInclude(typeof(ProgressMainScreen))]
  [XmlInclude(typeof(ProgressWaitForEventEnd))]
  [XmlInclude(typeof(ProgressWaitForHeistEnd))]
  [XmlInclude(typeof(ProgressStatesChange))]
  [XmlInclude(typeof(ProgressObjectives))]
  [XmlInclude(typeof(ProgressMarketState))]
  [XmlInclude(typeof(ProgressCharacterState))]
  [XmlInclude(typeof(ProgressGameFinished))]
  [XmlInclude(typeof(ProgressAchievement))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueInit))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueText))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueDecision))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueActorAnimation))]
  [XmlInclude(typeof(Nodes.Dialogue.DialoguePlaySound))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueHideOption))]
  [XmlInclude(typeof(Nodes.Dialogue.DialoguePrerequisite))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueOutcomeEvent))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueExit))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueLoot))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueActorSwitch))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueValueSwitch))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueValueWrite))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueJump))]
  [XmlInclude(typeof(Nodes.Dialogue.DialogueAchievement))]
  [XmlInclude(typeof(MultipleChoiceInit))]
  [XmlInclude(typeof(MultipleChoiceDecision))]
  [XmlInclude(typeof(MultipleChoiceOutcomeEvent))]
  [XmlInclude(typeof(MultipleChoiceOutcomeLoot))]
  [XmlInclude(typeof(MultipleChoiceLoot))]
  [XmlInclude(typeof(MultipleChoicePlaySound))]
  [XmlInclude(typeof(MultipleChoiceActorAnimation))]
  [XmlInclude(typeof(MultipleChoiceSceneAnimation))]
  [XmlInclude(typeof(MultipleChoiceSceneImage))]
  [XmlInclude(typeof(MultipleChoicePrerequisite))]
  [XmlInclude(typeof(Nodes.MultipleChoice.MultipleChoiceJump))]
  [XmlInclude(typeof(Nodes.MultipleChoice.MultipleChoiceValueSwitch))]
  [XmlInclude(typeof(Nodes.MultipleChoice.MultipleChoiceValueWrite))]
  [XmlInclude(typeof(MultipleChoiceExit))]
  [XmlInclude(typeof(MultipleChoiceAchievement))]
  [XmlInclude(typeof(Nodes.Map.HeistBreak))]
  [XmlInclude(typeof(Nodes.Map.HeistEvent))]
  [XmlInclude(typeof(Nodes.Map.HeistInit))]
  [XmlInclude(typeof(Nodes.Map.HeistLock))]
  [XmlInclude(typeof(Nodes.Map.HeistUnlock))]
  [XmlInclude(typeof(Nodes.Map.HeistAlertnessFork))]
  [XmlInclude(typeof(Nodes.Map.HeistAlertnessJoin))]
  [XmlInclude(typeof(Nodes.Map.HeistStageChange))]
  [XmlInclude(typeof(Nodes.Map.HeistExitDemo))]
  [XmlInclude(typeof(Nodes.Map.HeistCutscene))]
  [XmlInclude(typeof(Nodes.Heist.HeistValueSwitch))]
  [XmlInclude(typeof(Nodes.Map.HeistValueSwitchJoin))]
  [XmlInclude(typeof(Nodes.Heist.HeistValueWrite))]
  [XmlInclude(typeof(Nodes.Map.HeistCharacterState))]
  [XmlInclude(typeof(Nodes.Map.HeistExit))]
  [XmlInclude(typeof(Nodes.Map.HeistAchievement))]
  public abstract class Node {
    // Heist nodes use this as the key into heistProgress.states.
    public string id;
    // Progress nodes save their state under NODE:: followed by this name. Renaming a node detaches
    // it from any state already saved under the old name.
    public string name;
    public List<ConnectionPoint> InPoints;
    // Progress nodes treat OutPoints[0] as the default output, whose connections lead to the next
    // nodes to activate.
    public List<ConnectionPoint> OutPoints;

    // Being protected, this field is not written by XmlSerializer. It stays null after
    // deserialization until Init runs.
    protected MainControl mainControl;

    public void Init(MainControl mainControl) {
      this.mainControl = mainControl;
    }
  }
}
