using System;

// This script is how the QueueItem stores what damage the card does. Here we can specify all keywords that interact with a card getting played, along with other specialized factors such as custom logic.

namespace CALRIVAN.Queue.CardItems.Combat.Basic {
    /// <summary> The containing scriptable object for a generic damage, with animations set up - if need be. </summary>
    [Serializable]
    public class DamageSetup : DamageItem {
        // Damage related keywords
        public int damageHP;
        /// <summary>
        /// The flags are stored independently, so no combination is rejected here.
        /// </summary>
        public bool ignoreShield;
        public bool ignoreStealth;
        public bool ignorePayback;
        public bool giveStun;
        public bool attackerKeepStealth;

        // Animation related keywords
        public bool animate;
        /// <summary>
        /// Kept even when animate is false; nothing here ties the two fields together.
        /// </summary>
        public string animationTimeline;
        public bool useDamageModifier;
        
            /// <summary>
            /// The accessors return the serialized values as set, with no range checks, so damageHP
            /// may be zero or negative.
            /// </summary>
            public int DamageHp() { return damageHP; }
        
            public bool IgnoreShield() { return ignoreShield; }
        
            public bool IgnoreStealth() { return ignoreStealth; }
        
            public bool IgnorePayback() { return ignorePayback; }
        
            public bool GiveStun() { return giveStun; }

            public bool Animate() { return animate; }
        
            public string AnimationTimeline() {return animationTimeline; }

            public bool UseDamageModifier() { return useDamageModifier; }
            
            public bool AttackerKeepStealth() { return attackerKeepStealth; }
    }
}
