/*
 * Marks a map point; the one with the highest index is the first scroll target.
 */
using UnityEngine;

namespace Agents.WorldMap
{
    public class WorldMapFocusPoint : MonoBehaviour
    {
        public int index;
    }
}
