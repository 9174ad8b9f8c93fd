/*
 * Mutable per-node hacking state: accessibility, strength, node state, applied effects and the
 * values derived from them. Effects must go through AddEffect and RemoveEffect, which keep virusId
 * and additional in step and then refresh every effect's modifiers. The copy constructor clones
 * each effect, so the two copies share no effect objects.
 */
using System.Collections.Generic;
using Agents.Common;
using Agents.HeistEvents.Hacking.Nodes.Effects;

namespace AlvoNia.Agents.HeistEvents.Hacking.Nodes
{
    public class Stats
    {
        public bool accessible = true; //// deep copy
        public List<HackingNodeEffect> appliedEffects = new(); //// deep copy

        public int
            strength;

        public HackingNodeState state;
        public string virusId;
        public bool additional;

        public Stats()
        {
        }

        public Stats(int initStrength, HackingNodeState initState)
        {
            accessible = true;
            strength = initStrength;
            state = initState;
        }

        public Stats(Stats stats)
        {
            accessible = stats.accessible;
            strength = stats.strength;
            state = stats.state;
            virusId = stats.virusId;
            additional = stats.additional;

            foreach (HackingNodeEffect effect in stats.appliedEffects)
            {
                appliedEffects.Add(effect.Clone() as HackingNodeEffect);
            }
        }

        public void AddEffect(HackingNodeEffect effect)
        {
            appliedEffects.Add(effect);

            if (effect is VirusEffect virusEffect)
            {
                virusId = virusEffect.virusId;
            }

            UpdateAdditional();
            UpdateModifiers();
        }

        public void RemoveEffect(HackingNodeEffect effect)
        {
            effect.active = false;
            // The effect is marked inactive before removal, so any code still holding it sees it
            // as no longer active.
            appliedEffects.Remove(effect);

            if (effect is VirusEffect virusEffect)
            {
                // Clears virusId only if this virus is the current one, leaving a newer virus in
                // place.
                if (virusEffect.virusId == virusId)
                {
                    virusId = null;
                }
            }

            UpdateAdditional();
            UpdateModifiers();
        }

        public void ClearEffects()
        {
            // Removes from the front until the list is empty, and each RemoveEffect call updates
            // the flags and modifiers along the way.
            while (appliedEffects.Count > 0)
            {
                RemoveEffect(appliedEffects[0]);
            }

            virusId = null;
        }

        public bool HasVirus()
        {
            // False when virusId is null or has no characters.
            return virusId?.Length > 0;
        }

        private void UpdateAdditional()
        {
            // Counts only active effects that report Additional.
            additional = appliedEffects.Exists(e => e.active && e.Additional());
        }

        public void UpdateModifiers()
        {
            foreach (HackingNodeEffect e in appliedEffects)
            {
                e.UpdateModifiers();
            }
        }
    }
}
