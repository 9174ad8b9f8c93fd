/*
 * Static holder for the loot kinds, with Unknown as the last member.
 */
namespace Logic
{
    public static class Loot
    {
        public enum LootType
        {
            Alertness,
            Card,
            Money,
            Asset,
            HP,
            CardUpgrade,
            Unknown
        }
    }
}
