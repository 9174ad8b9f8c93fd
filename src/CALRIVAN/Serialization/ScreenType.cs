/*
 * Kinds of screen: hub, world map or generic screen.
 */
namespace CALRIVAN.Serialization
{
    public enum ScreenType
    {
        Hub,
        WorldMap,
        Screen
    }
}
