/*
 * Barrier node: blowing it counts as a capture, and outside preview mode a capture adds one to the
 * destroyed-barriers stat.
 */
namespace Agents.HeistEvents.Hacking.Nodes
{
    public class HackingNodeBarrierControl : HackingNodeControl
    {
        public override void Blow()
        {
            Capture();
        }

        public override void Capture()
        {
            base.Capture();
            if(!preview)
                TrackStat("hacking_destroyed_barriers_count", true, 1);
        }
    }
}
