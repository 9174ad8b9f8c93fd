/*
 * Branches the card queue on whether the last played card's type is in type. Processing reads the
 * most recent LastPlayedCard modifier from the queue handler and jumps to jumpTarget according to
 * jumpType. The modifier walk uses LastPlayedCard() instead, may mark the stats with an Ability
 * modifier on a match, and steers the walker the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agents.Common;
using Agents.Common.Cards.CardInstance;

namespace CALRIVAN.Queue.CardItems.Common.QueueManipulation
{
    public class LastPlayedType : Item
    {
        public JumpType jumpType;
        public string jumpTarget;
        public List<CardInstanceStats.CardType> type;
        public bool addAbilityModifier = false;
        public override void Process(CardsBaseState state)
        {
            var result = LastPlayedMatches(state, true);
            // Skip jumps when the type matches and Continue jumps when it does not; either way the
            // item then completes.
            switch (jumpType)
            {
                case JumpType.Skip:
                    if (result)
                    {
                        state.QueueItemSkipTo(jumpTarget);
                    }
                    break;
                case JumpType.Continue:
                    if (!result)
                    {
                        state.QueueItemSkipTo(jumpTarget);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            state.QueueItemCompleted();
        }
        
        public override void UpdateModifiers(QueueWalker walker, CardInstanceStats stats, Agents.Common.CardsBaseState state)
        {
            var result = LastPlayedMatches(state, false);
            
            if (addAbilityModifier && result)
            {
                stats.AddModifier(new CardInstanceStats.CardStatsModifier {id = "last_played_type", Ability = true});
            }
            switch (jumpType)
            {
                // The guarded cases come first, so reaching a plain Skip or Continue means no
                // jump.
                case JumpType.Skip when result:
                    walker.SkipTo(jumpTarget);
                    break;
                case JumpType.Continue when !result:
                    walker.SkipTo(jumpTarget);
                    break;
                case JumpType.Skip:
                case JumpType.Continue:
                    walker.Next();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private bool LastPlayedMatches(CardsBaseState state, bool processing)
        {
            // The processing path needs at least one LastPlayedCard modifier, since Last() throws
            // on an empty sequence. A null card counts as no match.
            var card = processing ? state.QueueHandler().CardModifiers<CardInstanceStats.LastPlayedCard>().Last().card : LastPlayedCard();
            return card != null && type.Contains(card.ObtainStats().type);
        }
    }
}
