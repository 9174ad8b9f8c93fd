/*
 * Status effect kinds that can apply to a target.
 */
namespace CALRIVAN.Queue
{
  public enum TargetEffect
  {
    Bleed,
    Burn,
    Mark,
    Stealth,
    Toxic
  }
}
