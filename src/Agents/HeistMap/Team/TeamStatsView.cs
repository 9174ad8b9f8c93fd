/*
 * Empty view type for team stats; it adds nothing to View.
 */
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using Logic.Heist;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.HeistMap.Team
{

    public class TeamStatsView: View {
        
    }
}
