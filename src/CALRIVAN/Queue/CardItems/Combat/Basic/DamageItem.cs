/*
 * Contract for one damage step: an HP amount, several ignore and stun flags, modifier use, stealth
 * keeping, and an animation timeline name.
 */
namespace CALRIVAN.Queue.CardItems.Combat.Basic
{
    public interface DamageItem
    {
        int DamageHp();
        bool IgnoreShield();
        bool IgnoreStealth();
        bool IgnorePayback();
        bool GiveStun();
        string AnimationTimeline();
        bool UseDamageModifier();
        bool AttackerKeepStealth();
    }
}
