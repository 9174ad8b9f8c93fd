/*
 * Shows the combat table: deck and garbage counters, one bottom panel per main player with the
 * current one shown, and timeline banners for turns and missing AP. AnimateTurnInit plays a turn
 * banner only after SideSwitch has set the flag; when a banner director stops, the flag is cleared
 * and the stored callback runs.
 */
using System.Collections.Generic;
using Agents.Common;
using Agents.HeistEvents.Combat.Players;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace Agents.HeistEvents.Combat.Table
{
    public class CombatTableView : TableManipulatorView<CombatTableControl, CombatPlayerStats>
    {
        //-

        public TextMeshProUGUI stateDeckTMP;
        public TextMeshProUGUI stateGarbageTMP;

        //- Data.State
        public Transform playerBottomPanels;
        public CombatBottomPanelControl currentBottomPanel;

        public PlayableDirector messageTurnPlayer;
        public PlayableDirector messageTurnEnemy;
        public PlayableDirector messageNotEnoughAP;

        /// <summary>
        /// Filled by InitMainBottomPanel; Add throws on a player added twice, and the lookups in
        /// SetMainPlayer throw for a player never added.
        /// </summary>
        private Dictionary<CombatPlayerControl, CombatBottomPanelControl> _bottomPanels =
            new Dictionary<CombatPlayerControl, CombatBottomPanelControl>();

        private bool _sideSwitch = false;

        private Animation.Callback _turnInitAnimationCallback;

        //- Unity
        private void OnEnable()
        {
            // Both turn banners share one stop callback; it is added on enable and removed on
            // disable, so repeated enable cycles do not stack handlers.
            messageTurnPlayer.stopped += TurnInitMessageCallback;
            messageTurnEnemy.stopped += TurnInitMessageCallback;
        }

        private void OnDisable()
        {
            messageTurnPlayer.stopped -= TurnInitMessageCallback;
            messageTurnEnemy.stopped -= TurnInitMessageCallback;
        }

        private CombatPlayerControl _currentMainPlayer;

        //-

        public void InitMainBottomPanel(CombatPlayerControl player)
        {
            var mainBottomPanel = Instantiate(player.bottomPanelPrefab, playerBottomPanels);
            mainBottomPanel.owner = player;
            _bottomPanels.Add(player, mainBottomPanel);
        }

        public void SetMainPlayer(CombatPlayerControl player)
        {
            // Hides the previous main player's panel before showing the new one, so this method
            // leaves only one panel shown.
            if (_currentMainPlayer != null)
            {
                _bottomPanels[_currentMainPlayer].Hide();
            }

            _currentMainPlayer = player;
            currentBottomPanel = _bottomPanels[_currentMainPlayer];
            currentBottomPanel.Show();
        }

        public override void UpdateStats(CombatPlayerStats stats)
        {
            // Stats of anyone but the current main player are ignored; the panel also gets whether
            // the player side is acting.
            if (_currentMainPlayer.Model == stats)
            {
                currentBottomPanel.UpdateStats(_currentMainPlayer, stats, IsPlayerTurn());
            }
        }

        public override void UpdateCardsCount(int deckCount, int garbageCount)
        {
            stateDeckTMP.text = deckCount.ToString();
            stateGarbageTMP.text = garbageCount.ToString();
        }

        //-

        public override void AnimateTurnInit(Animation.Callback callback, CardsBaseState cardsBaseState)
        {
            if (_sideSwitch)
            {
                // The callback is kept until the banner director stops; without a side switch it
                // runs at once.
                _turnInitAnimationCallback = callback;
                if(IsPlayerTurn()) messageTurnPlayer.Play();
                else messageTurnEnemy.Play();
            }
            else
            {
                callback?.Invoke();
            }
        }

        public void TurnInitMessageCallback(PlayableDirector director)
        {
            // Clears the flag so later turns skip the banner until SideSwitch is called again.
            _sideSwitch = false;
            _turnInitAnimationCallback?.Invoke();
        }

        public override void AnimateTurnEnd(Animation.Callback callback, CardsBaseState cardsBaseState)
        {
            callback.Invoke();
        }

        private bool IsPlayerTurn()
        {
            return Control.RootModel.CurrentSideIsPlayer();
        }

        public void SideSwitch()
        {
            _sideSwitch = true;
        }

        public CombatBottomPanelControl CurrentBottomPanel()
        {
            return currentBottomPanel;
        }
    }
}
