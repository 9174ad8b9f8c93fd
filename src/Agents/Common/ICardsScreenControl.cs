/*
 * Contract for a screen that reacts to each turn phase, from turn init through game over, and
 * supplies a gamepad bar state.
 */
namespace Agents.Common
{
    public interface ICardsScreenControl
    {
        AlvoNia.GamepadLayout.GamepadBarState MainGamepadBarState();

        void OnTurnInit();

        void OnTurnControl();

        void OnTurnControlExit();

        void OnCardSelector();

        void OnCardQueue();

        void OnTurnEnd();

        void OnGameOver();
    }
}
