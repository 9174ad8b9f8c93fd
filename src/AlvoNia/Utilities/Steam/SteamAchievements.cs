/*
 * Screen that sends achievement and stat updates to MainControl from input fields and calls Steam
 * user-stats requests directly. Update stores stats to Steam once per raised save flag, and only
 * after Steam has initialised.
 */
using CALRIVAN.Generics;
using Steamworks;
using TMPro;
using UnityEngine;

namespace AlvoNia.Utilities.Steam
{
    public class SteamAchievements : ScreenControl
	{
        private bool _triggerSave;
        public TMP_InputField achievementIdText;
        public TMP_InputField statIdText;
        public TMP_InputField statValueText;

        void Update()
        {
		    if (!_triggerSave)
            {
                return;
            }

		    if (!SteamManager.Initialized)
            {
                return;
            }

		    SteamUserStats.StoreStats();
		    // Lowered only after a store call, so a pending save waits across frames until Steam
		    // is ready.
		    _triggerSave = false;
        }

        public void TrackAchievement()
        {
            var achievementId = achievementIdText.text;
            MainControl.TrackAchievement(achievementId, false);
        }
        
        public void TrackAchievement(string achievementId)
        {
            MainControl.TrackAchievement(achievementId, false);
        }
        
        public void TrackStat()
        {
            var statId = statIdText.text;
            // int.Parse throws FormatException on text that is not a whole number.
            int statValue = int.Parse(statValueText.text);
            MainControl.TrackStat(statId, false, statValue, false);
        }
        
        public void RequestCurrentStats()
        {
            SteamUserStats.RequestCurrentStats();
        }

        public void RequestStats()
        {
            SteamUserStats.RequestUserStats(SteamUser.GetSteamID());
        }

        public void ResetStats()
        {
            // Passing true resets achievements as well as stats.
            SteamUserStats.ResetAllStats(true);
        }
    }
}
