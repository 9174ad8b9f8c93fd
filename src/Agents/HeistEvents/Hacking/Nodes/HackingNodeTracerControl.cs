/*
 * Node that records itself in the current action result's tracer list when captured. Blowing it is
 * treated as a capture.
 */
namespace Agents.HeistEvents.Hacking.Nodes
{
  public class HackingNodeTracerControl : HackingNodeControl
  {
    public override void Capture()
    {
      base.Capture();
      AddToResultTracersList();
    }

    public override void Blow()
    {
      Capture();
    }

    private void AddToResultTracersList()
    {
      var actionResult = RootControl.GetCurrentActionResult();
      
      // The Contains check keeps each tracer listed only once per result.
      if (!actionResult.tracersList.Contains(this))
      {
        actionResult.tracersList.Add(this);
      }
    }
  }
}
