/*
 * Activates one stage of the map: it stores the stage name and whether the stage is major, then
 * either switches the nodes at once or plays the timeline, and sets the stage's music. When a
 * timeline is assigned, Activate does not call ToggleNodes, so ToggleNodes has to be called
 * separately afterwards; it depends on the name and flag that Activate stored.
 */
using FMODUnity;
using CALRIVAN;
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Playables;

namespace Agents.HeistMap
{
    public class HeistMapStage : ChildControl<HeistMapControl, Model, Model, View>
    {
        public Nodes.NodeItemControl[] nodes;
        public PlayableDirector timeline;
        public string soundEventName;

        string _name;
        bool _major;

        public void Activate(string name, bool major)
        {
            _name = name;
            _major = major;

            if (timeline == null)
                ToggleNodes();
            else
                timeline.Play();

            MainControl.SetCurrentMusic(soundEventName);
        }

        public void ToggleNodes()
        {
            // A major stage replaces the current one through SetStage, a minor one is added
            // through AddStage, and in both cases the UI nodes are refreshed afterwards.
            if (_major)
                RootControl.SetStage(_name);
            else
                RootControl.AddStage(_name);

            RootControl.SetCurrentUINodes();
        }
    }
}
