/*
 * Wraps Steamworks.NET calls for achievements and stats. When the Steam manager is initialized,
 * Init records the app id, registers the stats-received and stats-stored callbacks, and requests
 * the current user stats. The received callback then marks Steam initialized, and marks it active
 * only for an OK result for this app. Achievement and stat tracking do nothing until those flags
 * are set, and each can store to Steam at once when asked to commit. OnUpdate stores stats once
 * whenever the commit flag is set, then clears it.
 */
using UnityEngine;
using Steamworks;

namespace Agents.Main
{
    public class SteamHandler
    {
        /// <summary>
        /// Set by either callback; together with _steamActive it gates achievement tracking.
        /// </summary>
        private bool   _steamInitialized;
        private bool   _steamActive;
        private AppId_t     _steamGameId;
        /// <summary>
        /// The callback handles are held in fields so they stay referenced while Steam delivers
        /// results.
        /// </summary>
        private Callback<UserStatsReceived_t> _steamUserStatsReceived;
        private Callback<UserStatsStored_t>   _steamUserStatsStored;
        private bool _commitAchievements = false;

        public void Init()
        {
            if (SteamManager.Initialized)
            {
                _steamGameId = SteamUtils.GetAppID();

                var username = SteamFriends.GetPersonaName();

                Debug.Log($"Steam App ID = {_steamGameId.m_AppId}; Name = {username}");

                _steamUserStatsReceived = Callback<UserStatsReceived_t>.Create(OnSteamUserStatsReceived);
                _steamUserStatsStored   = Callback<UserStatsStored_t>  .Create(OnSteamUserStatsStored);

                // Achievements can be read or set only after stats are requested. The result
                // arrives later through OnSteamUserStatsReceived. On failure Init returns early
                // and does not set the active flag.
                if ( ! SteamUserStats.RequestCurrentStats())
                {
                    Debug.LogError("Steam - unable to request current stats");
                    return;
                }

                Debug.Log("Steam - current stats requested");
            }
        }

        public void OnEnable()
        {

        }

        public void OnUpdate()
        {
            // Stores at most once per OnUpdate call, then clears the flag.
            if (_commitAchievements)
            {
                SteamUserStats.StoreStats();
                _commitAchievements = false;
            }
        }

        private class HGAchievement
        {
            public string id;
        }

        SteamHandler.HGAchievement[] _achievements = new HGAchievement[]
        {
            new HGAchievement { id = "i_know_a_guy"                  },
            new HGAchievement { id = "he_is_a_pirate"                },
            new HGAchievement { id = "mans_best_friend"              },
            new HGAchievement { id = "she_is_a_witch"                },
            new HGAchievement { id = "ghost_in_the_shell"            },
            new HGAchievement { id = "trouble_and_her_friends"       },
            new HGAchievement { id = "always_be_running"             },
            new HGAchievement { id = "the_sky_above_the_port"        },
            new HGAchievement { id = "pattern_recognition"           },
            new HGAchievement { id = "all_tomorrows_parties"         },
            new HGAchievement { id = "fire_in_the_sun"               },
            new HGAchievement { id = "freeware"                      },
            new HGAchievement { id = "the_great_escape"              },
            new HGAchievement { id = "minority_report"               },
            new HGAchievement { id = "heavy_weather"                 },
            new HGAchievement { id = "spirit_of_the_heist"           },
            new HGAchievement { id = "there_is_no_ai_in_the_team"    },
            new HGAchievement { id = "i_did_it_my_way"               },
            new HGAchievement { id = "still_waters_run_deep"         },
            new HGAchievement { id = "deal_with_the_devil"           },
            new HGAchievement { id = "business_is_business"          },
            new HGAchievement { id = "action_is_action"              },
            new HGAchievement { id = "flatline"                      },
            new HGAchievement { id = "burning_chrome"                },
            new HGAchievement { id = "data_trails"                   },
            new HGAchievement { id = "hack_the_planet"               },
            new HGAchievement { id = "daemon"                        },
            new HGAchievement { id = "chippin_in"                    },
            new HGAchievement { id = "hardwired"                     },
            new HGAchievement { id = "terminator"                    },
            new HGAchievement { id = "blade_runner"                  },
            new HGAchievement { id = "smasher"                       },
            new HGAchievement { id = "money_heist"                   },
            new HGAchievement { id = "neon_lotus"                    },
            new HGAchievement { id = "bolt_snap_bolt"                },
            new HGAchievement { id = "deaths_shadow"                 },
            new HGAchievement { id = "burn"                          },
            new HGAchievement { id = "pure_madness"                  },
            new HGAchievement { id = "like_a_storm"                  },
            new HGAchievement { id = "count_zero"                    },
            new HGAchievement { id = "nothing_personal"              },
            new HGAchievement { id = "all_part_of_a_plan"            },
            new HGAchievement { id = "renegade_of_funk"              },
        };

        public void TrackAchievement(string achievementId, bool commit)
        {
            Debug.Log($"tracking achievement {achievementId}");

            // All three checks must pass: the Steam manager is initialized and a stats callback
            // has set both flags. Otherwise the call only logs.
            if ( ! SteamManager.Initialized || ! _steamInitialized || ! _steamActive)
            {
                Debug.Log("Steam is not ready");
                return;
            }

            bool unlocked;
            // Reading first skips setting an achievement that is already unlocked.
            SteamUserStats.GetAchievement(achievementId, out unlocked);

            if ( ! unlocked)
            {
                // SetAchievement only changes local state, and StoreStats sends it to Steam.
                // Without commit, the unlock waits for a later store.
                if(SteamUserStats.SetAchievement(achievementId))
                {
                    Debug.Log($"Steam Achievement {achievementId} set");
                    if (commit)
                    {
                        SteamUserStats.StoreStats();

                    }
                }
                else
                {
                    Debug.LogError($"Steam Achievement {achievementId} failed to be set");
                }
            }
        }

        /// <summary>
        /// Runs after StoreStats completes. It marks Steam initialized on any stored result, then
        /// ignores results for other apps. A non-OK result for this app clears the active flag, so
        /// later tracking calls are skipped.
        /// </summary>
        private void OnSteamUserStatsStored(UserStatsStored_t statsReceived)
        {
            _steamInitialized = true;
            if (statsReceived.m_nGameID != _steamGameId.m_AppId)
            {
                Debug.Log($"Received stats for different app {statsReceived.m_nGameID}");
                return;
            }

            if (statsReceived.m_eResult != EResult.k_EResultOK) 
            {
                _steamActive = false;
                Debug.LogError($"There was an error initializing user stats. Result {statsReceived.m_eResult}");
                return;
            }

            Debug.Log($"stats stored");

        }

        /// <summary>
        /// Answers the RequestCurrentStats call in Init. Results for other app ids return before
        /// any flag changes; otherwise both flags are set from the result code.
        /// </summary>
        private void OnSteamUserStatsReceived(UserStatsReceived_t statsReceived)
        {
            Debug.Log("Steam User Stats Received");
            if (statsReceived.m_nGameID != _steamGameId.m_AppId)
            {
                Debug.Log($"Received stats for different app {statsReceived.m_nGameID}");
                return;
            }
            _steamInitialized = true;
            if (statsReceived.m_eResult != EResult.k_EResultOK)
            {
                _steamActive = false;
                Debug.LogError($"There was an error initializing user stats. Result {statsReceived.m_eResult}");
                return;
            }
            Debug.Log($"Steam User Stats Active");
            // Only an OK result for this app turns tracking on. A failed result leaves
            // _steamInitialized true but _steamActive false, so TrackAchievement returns early.
            _steamActive = true;
        }

        private class HGStat
        {
            public string id;
        }

        private HGStat[] _stats = new HGStat[]
        {
            new HGStat { id = "hacking_destroyed_barriers_count" },
            new HGStat { id = "hacking_captured_bridges_count" },
            new HGStat { id = "hacking_captured_objective_nodes_count" },
            new HGStat { id = "combat_defeated_human_enemies_count" },
            new HGStat { id = "combat_defeated_robot_enemies_count" },
            new HGStat { id = "combat_total_damage_sum" },
            new HGStat { id = "stats_total_money_sum" },
            new HGStat { id = "stats_cards_count" },
            new HGStat { id = "stats_cards_upgrade_count" },
        };

        public void TrackStat(string statId, int value, bool commit)
        {
            Debug.Log($"tracking stat {statId}");

            // Stats need only the active flag, which the received callback sets only for an OK
            // result for this app.
            if ( ! _steamActive)
            {
                Debug.Log("Steam is not ready");
                return;
            }

            // The value replaces the stored stat instead of adding to it, so callers must pass the
            // full value, not an increment.
            var newValue = value;
            if(SteamUserStats.SetStat(statId, newValue))
            {
                Debug.Log($"Steam Stat {statId} set to value {newValue}");
                if (commit)
                {
                    // As with achievements, without commit the new value stays local until a later
                    // StoreStats.
                    SteamUserStats.StoreStats();
                }
            }
            else
            {
                Debug.Log($"Steam Stat {statId} failed to be set to value {newValue}");
            }
        }
    }
}
