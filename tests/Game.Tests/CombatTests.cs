using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;
using Agents.HeistEvents.Combat;
using CALRIVAN.Generics;
using Start;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CombatTests
    {
        private static CombatControl EnterCombat(GameRun run)
        {
            UnityEngine.Random.InitState(1);
            var control = (CombatControl)run.Start("dev-combat").activeScreen;
            Click(control.devCombatControl.transform.Find("Init"));
            return control;
        }

        private static void Click(Component component) => component.GetComponent<Button>().onClick.Invoke();

        private static void Perform(GameRun run, string action) => run.Main.InputActions().FindAction(action).Perform();

        private static void Submit(GameRun run, GameObject target)
        {
            EventSystem.current.SetSelectedGameObject(target);
            Perform(run, "UI/Submit");
        }

        private static void PlayerTurn(GameRun run, CombatControl combat)
        {
            if (combat.combatTutorialControl.isActiveAndEnabled) Perform(run, "UI/Cancel");
            run.Until(() => combat.Model.CurrentState() == CardsBaseState.State.TurnControl && combat.Model.CurrentSideIsPlayer());
        }

        private static bool Play(GameRun run, CombatControl combat, CardInstanceControl card)
        {
            var alex = combat.Model.humanCharacters[0];
            Submit(run, card.ObtainView().gameObject);
            if (card.ObtainStats().APCost() > alex.Model.AP) return false;
            Mouse.current.position.value = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height * 0.6f);
            run.Until(() => combat.Model.PlayerSelector.IsSelecting() || combat.Model.CurrentState() == CardsBaseState.State.TurnControl && combat.Model.ActivatedCard() == null);
            var selector = combat.Model.PlayerSelector;
            if (selector.IsSelecting() && selector.SelectablePlayers.Count == 1) Submit(run, selector.SelectablePlayers[0].ObtainView().viewHUD.gameObject);
            else if (selector.IsSelecting()) Perform(run, "UI/Submit");
            run.Until(() => combat.Model.CurrentState() != CardsBaseState.State.CardQueue && combat.Model.CurrentState() != CardsBaseState.State.CardSelector && combat.Model.ActivatedCard() == null);
            return true;
        }

        [Fact]
        public void TheEncounterOpensWithDecksHandsIntentsAndThePlayersTurn()
        {
            using var run = new GameRun();
            var combat = EnterCombat(run);
            PlayerTurn(run, combat);
            var alex = combat.Model.humanCharacters.Single();
            var guard = combat.Model.enemyCharacters.Single();
            Assert.Equal(5, alex.combatCardsControl.Hand().CardsCount());
            Assert.Equal(3, alex.combatCardsControl.Deck().CardsCount());
            Assert.Equal(2, guard.combatCardsControl.Hand().CardsCount());
            Assert.Equal(2, guard.ObtainView().viewHUD.indicatorsGroup.GetComponentsInChildren<AlvoNia.Agents.Common.Cards.IntentControl>().Length);
            Assert.Equal(3, alex.Model.AP);
            Assert.Equal(40, alex.Model.HP);
            Assert.Equal(30, guard.Model.HP);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ACardPlayedOnAnEnemyPaysDamagesAndIsDiscardedAndAnUnpayableCardIsRefused()
        {
            using var run = new GameRun();
            var combat = EnterCombat(run);
            PlayerTurn(run, combat);
            var alex = combat.Model.humanCharacters.Single();
            var guard = combat.Model.enemyCharacters.Single();
            var strike = alex.combatCardsControl.Hand().Cards().First(card => card.cardId == "strike");
            Assert.True(Play(run, combat, strike));
            Assert.Equal(24, guard.Model.HP);
            Assert.Equal(2, alex.Model.AP);
            Assert.Contains(strike, alex.combatCardsControl.Garbage().Cards());
            CardInstanceControl refused = null;
            while (refused == null)
            {
                var card = alex.combatCardsControl.Hand().Cards().First();
                if (!Play(run, combat, card)) refused = card;
            }
            Assert.Contains(refused, alex.combatCardsControl.Hand().Cards());
            Assert.True(combat.combatTableControl.View.messageNotEnoughAP.state == UnityEngine.Playables.PlayState.Playing);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void EndTurnLetsTheEnemyPlayItsIntentsThenThePlayersNextTurnBegins()
        {
            using var run = new GameRun();
            var combat = EnterCombat(run);
            PlayerTurn(run, combat);
            var alex = combat.Model.humanCharacters.Single();
            Click(combat.combatTableControl.endTurnBtn);
            run.Until(() => !combat.Model.CurrentSideIsPlayer());
            PlayerTurn(run, combat);
            Assert.Equal(34, alex.Model.HP);
            Assert.Equal(2, combat.Model.enemyCharacters[0].combatCardsControl.Garbage().CardsCount());
            Assert.Equal(3, alex.Model.AP);
            Assert.Empty(Engine.Errors);
        }
    }
}
