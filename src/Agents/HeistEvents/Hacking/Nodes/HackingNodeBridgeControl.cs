/*
 * Bridge node; outside preview mode, each capture adds one to the captured-bridges stat.
 */
namespace Agents.HeistEvents.Hacking.Nodes
{
    public class HackingNodeBridgeControl : HackingNodeControl
    {
        public override void Capture()
        {
            base.Capture();
            if (!preview)
                TrackStat("hacking_captured_bridges_count", true, 1);
        }
    }
}
