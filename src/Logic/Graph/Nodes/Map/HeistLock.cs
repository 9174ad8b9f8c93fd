/*
 * Map node that gates the route behind it until a HeistMapZoneUnlockedEvent targeting its id has
 * been recorded. While locked it passes inactive to everything it propagates to and is not
 * passable, so neighbour listings leave it out; once unlocked it acts as a pass-through.
 */
using Agents.Main;
using CALRIVAN.Serialization;

namespace Logic.Graph.Nodes.Map
{
    public class HeistLock : HeistMapNode
    {
        public int zone;

        public override void EnterNode(HeistProgress heistProgress, HeistTeamState teamState, MainControl mainControl)
        {
            base.EnterNode(heistProgress, teamState, mainControl);
            FinishNode(heistProgress, teamState, mainControl);
        }

        public override void UpdateNodeStates(HeistProgress heistProgress, HeistMapNode[] currentNodes, bool shouldBeActive,
            bool shouldBeVisible)
        {
            // Only activity is gated; visibility passes through, so nodes behind a lock can be
            // shown while inactive.
            var isUnlocked = IsUnlocked(heistProgress);
            
            var activeRule = shouldBeActive && isUnlocked;
            base.UpdateNodeStates(heistProgress, currentNodes, activeRule, shouldBeVisible);
        }

        private bool IsUnlocked(HeistProgress heistProgress)
        {
            // Checks heistProgress.GetMapEvents() and, when an active team exists,
            // runProgress.GetMapEvents(); a matching event in either list unlocks.
            var isUnlockedInRun = heistProgress.GetMapEvents().Exists(mapEvent =>
                (mapEvent as HeistMapZoneUnlockedEvent) != null &&
                (mapEvent as HeistMapZoneUnlockedEvent).targetNodeId == this.id);
            
            var isUnlockedInTeamAndRun = heistProgress.GetActiveTeam() != null &&
                                         heistProgress.runProgress.GetMapEvents().Exists(mapEvent =>
                                             (mapEvent as HeistMapZoneUnlockedEvent) != null &&
                                             (mapEvent as HeistMapZoneUnlockedEvent).targetNodeId == this.id);

            return isUnlockedInRun || isUnlockedInTeamAndRun;
        }

        public override bool IsSelectable(HeistProgress heistProgress)
        {
            return false;
        }

        /// <summary>
        /// HeistUnlock records the matching event on runProgress when entered.
        /// </summary>
        public override bool IsPassable(HeistProgress heistProgress)
        {
            return this.IsUnlocked(heistProgress);
        }
    }
}
