/*
 * Immutable snapshot of the draft as shown to the player, tracking the card ids that were drafted,
 * passed on, burned and last received. Execute applies one move and returns a new snapshot built
 * through With, which keeps any list not supplied, so the caller must store the result.
 */
using epicgameserver.Models;
using System.Collections.Immutable;
using System.Linq;
using UnityEngine;

namespace epic.darkdraft {
    public class DraftUiGameState {
        public DraftUiGameState() {
            PassedCards = ImmutableList<string>.Empty;
            BurnedCards = ImmutableList<string>.Empty;
            DraftedCards = ImmutableList<string>.Empty;
            LastReceive = ImmutableList<string>.Empty;
        }
        public ImmutableList<string> PassedCards { get; private set; }
        public ImmutableList<string> BurnedCards { get; private set; }
        public ImmutableList<string> DraftedCards { get; private set; }
        public ImmutableList<string> LastReceive { get; private set; }

        public DraftUiGameState With(
            ImmutableList<string> drafted = null,
            ImmutableList<string> passed = null,
            ImmutableList<string> burned = null,
            ImmutableList<string> lastReceive = null) {

            return new DraftUiGameState {
                PassedCards = passed ?? PassedCards,
                BurnedCards = burned ?? BurnedCards,
                DraftedCards = drafted ?? DraftedCards,
                LastReceive = lastReceive ?? LastReceive
            };
        }

        public DraftUiGameState Execute(DarkDraftMoveData move) {
            if (move.MoveType == DarkDraftMoveType.receive) {
                var recv = move.Cards.ToImmutableList();
                return With(null, null, null, recv);
            }
            else if (move.MoveType == DarkDraftMoveType.send && move.Cards.Length == 1) { //draft
                var draftCards = move.Cards.ToImmutableList();
                var drafted = DraftedCards.AddRange(draftCards);

                // Every received card that is not sent becomes passed, and LastReceive is kept
                // rather than cleared. Except drops duplicate ids, so an id repeated in the
                // received cards is added only once.
                var passed = PassedCards.AddRange(LastReceive.Except(move.Cards));
                return With(drafted, passed);
            }
            else if (move.MoveType == DarkDraftMoveType.send && move.Cards.Length == 2) { //burn
                var burnCards = move.Cards.ToImmutableList();
                var drafted = DraftedCards.AddRange(burnCards);

                // Sending two cards drafts both, and the rest of the received cards are burned
                // instead of passed.
                var burned = BurnedCards.AddRange(LastReceive.Except(move.Cards));
                return With(drafted, null, burned);
            }
            else {
                // Any other move type or card count is rejected.
                throw new System.ArgumentException(move.ToString());
            }
        }

        /// <summary>
        /// Two burned cards make one round: 0 burned is round 1, 6 burned is round 4, and from 18
        /// on it stays at 10.
        /// </summary>
        public int Round => Mathf.Clamp(BurnedCards.Count / 2 + 1, 0, 10);
    }
}
