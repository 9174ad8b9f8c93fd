/*
 * Empty View subclass for the black market screen, adding no members.
 */
using CALRIVAN.Generics;

namespace Agents.BlackMarket
{
    public class BlackMarketView : View
    {
        
    }
}
