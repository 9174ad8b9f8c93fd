/*
 * Empty view type for a team icon; it adds nothing to View.
 */
using CALRIVAN.Generics;
using CALRIVAN.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace Agents.HeistMap.Team
{
    public class TeamIconView: View {
        
    }
}
