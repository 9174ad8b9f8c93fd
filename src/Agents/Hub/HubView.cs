/*
 * Empty View subclass used as the hub screen's view type.
 */
using CALRIVAN.Generics;

namespace Agents.Hub
{
    public class HubView : View
    {
    }
}
