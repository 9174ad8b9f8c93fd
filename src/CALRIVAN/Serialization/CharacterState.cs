/*
 * Serializable snapshot of a character's stats and cyberware. Installing or uninstalling a
 * cyberware adds or removes its id and applies each of its mods with sign +1 or -1. As a result,
 * installing and then uninstalling the same item restores the numbers when nothing else changed in
 * between. Clone copies the value fields and gives the copy its own cyberware lists.
 */
using System;
using System.Collections.Generic;
using Logic.Heist;
using UnityEngine;
using Kind = Logic.Heist.CyberwareRegistry.CyberwareMod.Kind;

namespace CALRIVAN.Serialization
{
    [Serializable]
    public class CharacterState : ICloneable
    {
        public string id;
        public string className;
        /// <summary>
        /// Private, so ordinary writes go through SetHP and its clamp; HP exposes the value
        /// read-only.
        /// </summary>
        [SerializeField] private int hp;
        public int MaxHP;
        public int MaxAP;
        public int MaxHandSize;
        public int Memory;
        public int DeckSize;
        public int StackSize;
        public int StartShield;
        public int StartSlow;
        public int StartToxic;
        public int StartBleed;
        public int StartBurn;
        public int StartStun;
        public int StartInjury;
        public int StartHaste;
        public int StartStealth;
        public int StartPayback;
        public List<string> cyberwareAvailable = new List<string>();
        public List<string> cyberwareInstalled = new List<string>();

        public int HP => hp;

        public void SetHP(int value)
        {
            // Clamps into 0..MaxHP: with MaxHP 10, SetHP(15) stores 10 and SetHP(-3) stores 0.
            hp = Mathf.Clamp(value, 0, MaxHP);
        }

        public void InstallCyberware(CyberwareRegistry.Cyberware cyberware)
        {
            // Adds the id even if it is already listed; Remove in UninstallCyberware deletes only
            // one occurrence.
            cyberwareInstalled.Add(cyberware.id);
            ApplyMods(cyberware, 1);
        }

        public void UninstallCyberware(CyberwareRegistry.Cyberware cyberware)
        {
            cyberwareInstalled.Remove(cyberware.id);
            ApplyMods(cyberware, -1);
        }

        private void ApplyMods(CyberwareRegistry.Cyberware cyberware, int sign)
        {
            // A mod of kind MaxHP with value 5 raises MaxHP and hp by 5 on install and lowers both
            // by 5 on uninstall. Kinds with no case below change nothing.
            foreach (var mod in cyberware.mods)
            {
                var value = sign * mod.value;
                switch (mod.kind)
                {
                    case Kind.MaxAP: MaxAP += value; break;
                    // Current hp shifts by the same amount, so 8/10 becomes 13/15 with a +5 mod;
                    // this write bypasses the SetHP clamp.
                    case Kind.MaxHP: MaxHP += value; hp += value; break;
                    case Kind.MaxHandSize: MaxHandSize += value; break;
                    case Kind.DeckSize: DeckSize += value; break;
                    case Kind.StartShield: StartShield += value; break;
                    case Kind.Memory: Memory += value; break;
                    case Kind.StackSize: StackSize += value; break;
                    case Kind.StartSlow: StartSlow += value; break;
                    case Kind.StartToxic: StartToxic += value; break;
                    case Kind.StartBleed: StartBleed += value; break;
                    case Kind.StartBurn: StartBurn += value; break;
                    case Kind.StartStun: StartStun += value; break;
                    case Kind.StartInjury: StartInjury += value; break;
                    case Kind.StartHaste: StartHaste += value; break;
                    case Kind.StartStealth: StartStealth += value; break;
                    case Kind.StartPayback: StartPayback += value; break;
                }
            }
        }

        public object Clone()
        {
            // MemberwiseClone copies the numbers and strings; the lists are then replaced so that
            // editing the clone's cyberware leaves the original unchanged.
            var clone = (CharacterState)MemberwiseClone();
            clone.cyberwareAvailable = new List<string>(cyberwareAvailable);
            clone.cyberwareInstalled = new List<string>(cyberwareInstalled);
            return clone;
        }
    }
}
