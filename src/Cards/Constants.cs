/*
 * Shared constants: character and deck ids, keys for stored state and black market records,
 * per-card and cyberware limits, card animation durations, hand card scales, hacking node colours,
 * and achievement thresholds.
 */
using UnityEngine;

namespace Cards
{
    public static class Constants
    {
        public const string AlexCharacterId = "Alex";
        public const string WernerCharacterId = "Werner";
        public const string AlexPrimaryDeckId = "Alex--primary";

        public const string StateObjectives = "OBJECTIVES";
        public const string StateObjectivePrefix = "OBJECTIVE";
        public const string BlackMarketSeenCards = "BLACK_MARKET::SEEN_CARDS";
        public const string BlackMarketSeenCyberware = "BLACK_MARKET::SEEN_CYBERWARE";

        public const int SingleCardLimit = 3;
        public const int CyberwareLimit = 4;

        /// <summary>
        /// Animation durations; several come in main and enemy pairs, for example activation at
        /// 0.25 for main and 0.5 for enemy.
        /// </summary>
        public const float CardBaseDrawDuration = 0.33f;
        public const float CardDrawDelay = 0.1f;
        public const float CardToDockedDuration = 0.15f;
        public const float CardToSelectedDuration = 0.15f;
        public const float CardFollowMouseDuration = 0.1f;
        public const float CardToActivatedMainDuration = 0.25f;
        public const float CardToActivatedEnemyDuration = 0.5f;
        public const float CardStartPlayingMainDuration = 0.5f;
        public const float CardStartPlayingEnemyDuration = 0.5f;
        public const float CardDiscardMainDuration = 0.33f;
        public const float CardDiscardEnemyDuration = 0.33f;
        public const float CardBuryingDuration = 0.33f;
        public const float CardEquipDuration = 0.33f;

        public static readonly Vector3 HandCardBaseScale = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// Hover enlarges x and y by 20% and keeps z at 1, so depth is unchanged.
        /// </summary>
        public static readonly Vector3 HandCardHoverScale = new Vector3(1.2f, 1.2f, 1f);

        /// <summary>
        /// RGB components in 0..1 with alpha defaulting to 1; only the virus colour sets alpha, to
        /// 0.3.
        /// </summary>
        public static readonly Color HackingNodeColorStrength = new Color(1f, 0.8f, 0.2f);
        public static readonly Color HackingNodeColorInteractive = new Color(0.2f, 0.9f, 1f);
        public static readonly Color HackingNodeColorNoninteractive = new Color(0.6f, 0.6f, 0.6f);
        public static readonly Color HackingNodeColorInaccessible = new Color(1f, 0.3f, 0.3f);
        public static readonly Color HackingNodeColorCaptured = new Color(0.3f, 1f, 0.4f);
        public static readonly Color HackingNodeColorDestroyed = new Color(0.4f, 0.4f, 0.4f);
        public static readonly Color HackingNodeColorInvisible = new Color(0.3f, 0.3f, 0.3f);
        public static readonly Color HackingNodeColorVirus = new Color(1f, 1f, 1f, 0.3f);
        public static readonly Color HackingNodeRavensActiveColor = Color.white;
        public static readonly Color HackingNodeRavensInactiveColor = Color.gray;

        /// <summary>
        /// Integer thresholds whose names tie them to achievements: three counts of 10, a sum of 50
        /// and a sum of 1000.
        /// </summary>
        public const int SteamAchievementNeonLotusAPLimit = 10;
        public const int SteamAchievementPureMadnessCardCount = 10;
        public const int SteamAchievementCountZeroCardCount = 10;
        public const int SteamAchievementBurnDamageSum = 50;
        public const int SteamAchievementSilverHandMoneySum = 1000;
    }
}
