/*
 * Declares a void callback type that takes no arguments, used as a change notification.
 */
namespace Agents.Common
{
    public delegate void CardCountersUpdateEvent();
}
