/*
 * Empty subtype of HackingNodeControl; it behaves exactly like the base node.
 */
using UnityEngine;

namespace Agents.HeistEvents.Hacking.Nodes
{
    public class HackingNodeInitControl : HackingNodeControl
    {
    }
}
