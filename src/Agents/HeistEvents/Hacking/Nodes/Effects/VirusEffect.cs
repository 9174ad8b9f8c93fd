/*
 * Shared base that marks node effects as viruses and adds no behaviour.
 */
namespace Agents.HeistEvents.Hacking.Nodes.Effects
{
  public abstract class VirusEffect : HackingNodeEffect
  {
    public VirusEffect(HackingNodeControl node) : base(node)
    {
    }
  }
}
