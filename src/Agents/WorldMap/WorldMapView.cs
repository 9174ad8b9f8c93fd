/*
 * Adds no members to View; it gives the world map its own view type.
 */
using CALRIVAN.Generics;

namespace Agents.WorldMap
{
    public class WorldMapView : View
    {
    }
}
