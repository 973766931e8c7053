/*
 * Turns game moves and view actions into short rich-text chat lines for one viewing player, whose
 * id comes from the logger context. Each line passes through AllignedMessage. A line about the
 * viewer is set left with a bluish colour, and any other line is set right with a reddish one.
 * Card names become underlined links keyed by a string id derived from the name. Both GenerateLog
 * overloads read the current GameState to turn ids into names and effects. They must therefore run
 * while that state still holds the cards, players and queued effects the move refers to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EpicServerCore
{
    public static class EpicLogger
    {
        /// <summary>
        /// A card target shows as a link to the card's name; any other target type falls through to
        /// a player lookup by the same id.
        /// </summary>
        private static string GetTargetName(GameState gs, EffectTarget t)
        {
            return t.TargetType == TargetType.Card ? gs.GetCard<GameCard>(t.Id).Name.CreateCardLink() : gs.GetPlayer(t.Id).Name;
        }
        /// <summary>
        /// Returns notargetformat unchanged for an empty sequence; otherwise the names, joined by a
        /// comma and a space, fill slot {0} of format. Example: cards A and B with format
        /// "targeting {0}" give "targeting " followed by link A, ", ", link B.
        /// </summary>
        private static string GetTargetNames(GameState gs, IEnumerable<EffectTarget> targets, string notargetformat, string format)
        {
            
            if (targets.Count() == 0)
                return notargetformat;
            return string.Format(format, string.Join(", ", targets.Select((t) =>
            {
                
                return GetTargetName(gs, t);
            }).ToArray()));
            
        }
        /// <summary>
        /// Describes one player-supplied input of a played card: its targets, a chosen option, or
        /// damage assignments. Any other input type throws, so each new EffectInput subclass needs
        /// a branch here.
        /// </summary>
        private static string FormatInput(GameState gs, PlayCardMove m, EffectInput input)
        {

            // An empty target list yields an empty string, so that input adds nothing after the
            // card link.
            if (input is TargetedEffectInput)
                return GetTargetNames(gs, (input as TargetedEffectInput).Targets, string.Empty, "targeting {0}");
            if (input is ChoiceEffectInput)
            {
                var choice = (input as ChoiceEffectInput);
                // The choice index alone carries no text, so the card is played again with no
                // inputs on a new GameContext built from gs. The effect that this play puts first
                // in that context's queue is taken as the choice effect whose option list the
                // index points into.
                var context = (new PlayCardMove(m.CardId, null)).Execute(new GameContext(gs));
                // The as-cast gives null when the first queued effect is not a ChoiceEffectInfo,
                // and the next line then throws.
                var eff = context.State.EffectsQueue.First() as ChoiceEffectInfo;
                // Example: ChoiceIndex 1 picks the second entry of Choices, and that entry's
                // Description is quoted in the log.
                return "choosing \"" + eff.Choices[choice.ChoiceIndex].Description + "\"";
            }
            if (input is AssignDamageEffectInput)
            {
                var damageInput = (input as AssignDamageEffectInput);
                // Each assignment is resolved to a card link or a player name the same way
                // GetTargetName does, but from the assignment's own TargetType and TargetId
                // fields.
                var names = damageInput.Assignments.Select((inpAssignment) => inpAssignment.TargetType == TargetType.Card? gs.GetCard<GameCard>(inpAssignment.TargetId).Name.CreateCardLink() : gs.GetPlayer(inpAssignment.TargetId).Name);
                return "targetting \"" + string.Join(", ", names.ToArray()) +  "\"";
            }
            throw new Exception("Unknown EffectInput");
        }

        /// <summary>
        /// Picks the player the log attributes a move to. During trigger resolution that is the
        /// resolving player; otherwise it is the initiative holder. Calling it after the game has
        /// ended throws.
        /// </summary>
        public static GamePlayer GetMovePlayer(this GameState gs)
        {
            if (gs.GameEnded)
                throw new Exception("Game has ended!");
            if (gs.ResolvingTriggers)
                return gs.GetPlayer(gs.ResolvingPlayerId);
            return gs.InitiativePlayer;
        }

        private static string JoinString(IEnumerable<string> l)
        {
            return  string.Join(",", l.ToArray());
        }

        private static string CreateCardLink(this string cardName)
        {
            // Example: for a card name N, the link id is NameToStringId(N) and the visible
            // underlined text is N itself.
            return string.Format("<u><link=\"card:{0}\">{1}</link></u>", Qualenia.Object.StringUtils.NameToStringId(cardName), cardName);
        }

        private static string AllignedMessage(string text, bool owner)
        {
            // Argument 0 is the alignment, 1 the text and 2 the RGBA colour. The viewer's own
            // lines go left with the bluish colour; the other player's lines go right with the
            // reddish one.
            return string.Format("<color={2}><align=\"{0}\">{1}",  owner ? "left" : "right", text, owner ? "#D7D8F9FF" : "#F9D7D7FF");
        }
        

        /// <summary>
        /// Produces exactly one line per move. A move type not handled below logs just its type
        /// name, so new move types still show up.
        /// </summary>
        public static string GenerateLog(this EpicLoggerContext logctx, GameState gs, GameMove move)
        {
            // Alignment follows whether the viewer is the acting player. The name prefix comes
            // from GetMovePlayer, which can name the resolving or initiative player instead, and
            // which throws once the game has ended.
            bool isPlayerActing = gs.ActingPlayer.PlayerId == logctx.PlayerId;
            string pl = GetMovePlayer(gs).Name +": ";

            if (move is PlayCardMove)
            {
                var m = (move as PlayCardMove);
                // Each input is formatted by FormatInput and the pieces are joined with a bare
                // comma. A move with no inputs leaves the line ending in the card link and a
                // space.
                return AllignedMessage(pl +  "Plays " + gs.GetCard<GameCard>(m.CardId).Name.CreateCardLink() + " " + string.Join(",", m.Inputs.Select((inp) =>
                {

                    return FormatInput(gs, m, inp);
                }).ToArray()), isPlayerActing);
            }
            else if (move is ResolveTargetedEffectMove)
            {
                var m = (move as ResolveTargetedEffectMove);
                // The effect is found by id in the current queue, and First throws if it is
                // absent, so the log must be built while the effect is still queued.
                var effect = gs.EffectsQueue.First((e) => e.Id == m.EffectContextId);

                return AllignedMessage(pl + "Resolves \"" + effect.Description + "\" " + GetTargetNames(gs, m.Targets, "with no targets", "targeting {0}"), isPlayerActing);
            }
            else if (move is PassMove)
            {
                return AllignedMessage(pl + "Passes", isPlayerActing);
            }
            else if (move is PlayPowerMove)
            {
                var m = (move as PlayPowerMove);
                // Powers are looked up by id across AllPowers. The line names the card the power
                // belongs to, followed by the effect's description.
                var power = gs.AllPowers.FirstOrDefault((p) => p.Id == m.PowerId);

                return AllignedMessage(pl + "Activates " + gs.GetCard<GameCard>(power.Card).Name.CreateCardLink() + " " + power.Effect.Description, isPlayerActing);
            }
            else if (move is DeclareAttackersMove)
            {
                var m = (move as DeclareAttackersMove);

                // Attacker ids become card links joined with a bare comma; an empty declaration
                // leaves nothing after the label.
                return AllignedMessage(pl + "Declares attackers " + JoinString(m.Attackers.Select((id) =>
                {

                    return gs.GetCard<GameCard>(id).Name.CreateCardLink();
                })), isPlayerActing);
            }
            else if (move is DeclareBlockersMove)
            {
                var m = (move as DeclareBlockersMove);

                return AllignedMessage(pl + "Declares blockers " + JoinString(m.Blockers.Select((id) =>
                {

                    return gs.GetCard<GameCard>(id).Name.CreateCardLink();
                })), isPlayerActing);
            }
            else if (move is ResolveEffectMove)
            {
                var m = (move as ResolveEffectMove);
                // Same queue lookup as for targeted effects, so the same rule about building the
                // log while the effect is queued holds.
                var effect = gs.EffectsQueue.First((e) => e.Id == m.EffectContextId);
                return AllignedMessage(pl + "Resolves effect \"" + effect.Description + "\"", isPlayerActing);
            }
            else
                return AllignedMessage(move.GetType().Name, isPlayerActing);
        }
        /// <summary>
        /// An iterator: nothing here runs until the caller enumerates the result, and the game
        /// state is read at that moment rather than at call time. One action may yield zero, one or
        /// several lines.
        /// </summary>
        public static IEnumerable<string> GenerateLog(this EpicLoggerContext logctx, GameState gs, ViewAction move)
        {
            // Card set-ups produce no line, as do UI initialisation and player updates below.
            if (move is SetCardsAction)
            {

            }
            else if (move is PhaseChangeAction)
            {
                var m = (move as PhaseChangeAction);

                var pl = gs.GetPlayer(m.PhaseInfo.CurrentPlayerId).Name;
                // The opponent is taken as the other of ids 0 and 1: current player 1 gives
                // opponent 0, and any other current id gives 1.
                var opp = gs.GetPlayer(m.PhaseInfo.CurrentPlayerId == 1 ? 0 : 1).Name;
                // Phase lines are aligned by who holds the initiative, not by who is acting.
                var isPlayerInitiative = logctx.PlayerId == m.PhaseInfo.InitiativePlayerId;

                switch (m.PhaseInfo.Phase)
                {
                    case GamePhaseEnum.Cur_MainPhase:
                        yield return AllignedMessage("It is now " + pl + " Main Phase", isPlayerInitiative);
                        break;
                    // The damage-assignment phases and the two effect-resolution phases add no
                    // line.
                    case GamePhaseEnum.Assign_Damage_Cur:
                    case GamePhaseEnum.Assign_Damage_Opp:
                        break;
                    case GamePhaseEnum.Block:
                        yield return AllignedMessage(opp + " is declaring blockers", isPlayerInitiative);
                        break;
                    case GamePhaseEnum.Attack_Cur_Events:
                    case GamePhaseEnum.Block_Cur_Events:
                        yield return AllignedMessage(pl + " can play events", isPlayerInitiative);
                        break;
                    case GamePhaseEnum.Attack_Opp_Events:
                    case GamePhaseEnum.Block_Opp_Events:
                        yield return AllignedMessage(opp + " can play events", isPlayerInitiative);
                        break;
                    case GamePhaseEnum.Opp_EndPhase:
                        yield return AllignedMessage(opp + " can play events (end turn)", isPlayerInitiative);
                        break;
                    case GamePhaseEnum.EndPhase_ResolveEffects:
                    case GamePhaseEnum.Deal_Damage_ResolveEffects:
                        break;
                    default:
                        // Phases without their own wording print the enum name. Unlike the cases
                        // above, this line skips AllignedMessage, so it has no alignment or colour
                        // tags.
                        yield return "It is now " + pl + " " + m.PhaseInfo.Phase;
                        break;
                }


            }
            else if (move is InitUiAction) { }
            else if (move is SetPlayerAction) { }
            else if (move is MoveCardsAction)
            {
                var m = (move as MoveCardsAction);
                // Most card movements are aligned by the acting player; draws, reveals and plays
                // are aligned by the card's owner instead.
                bool isPlayerActing = logctx.PlayerId == gs.ActingPlayer.PlayerId;

                switch (m.Reason)
                {
                    case MoveCardReason.Draw:
                        foreach (var c in m.Cards)
                        {
                            var cOwner = gs.GetPlayer(c.OwnerId);
                            // Only the owner sees which card was drawn; for the other viewer the
                            // line ends at "draws ".
                            yield return AllignedMessage(cOwner.Name + " draws " + (c.OwnerId == logctx.PlayerId ? CreateCardLink(c.Name) : string.Empty), cOwner.PlayerId == logctx.PlayerId);
                        }
                        break;
                    case MoveCardReason.Break:
                        foreach (var c in m.Cards)
                        {
                            yield return AllignedMessage(CreateCardLink(c.Name) + " is broken", isPlayerActing);
                        }
                        break;
                    case MoveCardReason.AddToken:
                        foreach (var c in m.Cards)
                        {
                            yield return AllignedMessage(CreateCardLink(c.Name) + " is created", isPlayerActing);
                        }
                        break;
                    case MoveCardReason.RemoveToken:
                        foreach (var c in m.Cards)
                        {
                            yield return AllignedMessage(CreateCardLink(c.Name) + " is removed", isPlayerActing);
                        }
                        break;
                    case MoveCardReason.Banish:
                        foreach (var c in m.Cards)
                        {
                            yield return AllignedMessage(CreateCardLink(c.Name) + " is banished", isPlayerActing);
                        }
                        break;
                    case MoveCardReason.Recall:
                        foreach (var c in m.Cards)
                        {
                            yield return AllignedMessage(CreateCardLink(c.Name) + " is recalled", isPlayerActing);
                        }
                        break;
                    case MoveCardReason.Reveal:
                        foreach (var c in m.Cards)
                        {
                            yield return AllignedMessage(gs.GetPlayer(c.OwnerId).Name + " reveals " + CreateCardLink(c.Name), gs.GetPlayer(c.OwnerId).PlayerId == logctx.PlayerId);
                        }
                        break;
                    case MoveCardReason.Play:
                        foreach (var c in m.Cards)
                        {
                            var cOwner = gs.GetPlayer(c.OwnerId);
                            yield return AllignedMessage(CreateCardLink(c.Name) + " is played for " + cOwner.Name, cOwner.PlayerId == logctx.PlayerId);
                        }
                        break;
                    // These reasons are moved without a log line. Any reason not listed falls to
                    // the default and logs its enum name.
                    case MoveCardReason.Discard:
                    case MoveCardReason.Cast:
                    case MoveCardReason.Move:
                    case MoveCardReason.RevealDeck:
                        break;
                    default:
                        yield return AllignedMessage("MoveCards " + m.Reason, isPlayerActing);
                        break;
                }
            }
            else if (move is DealDamageAction)
            {
                var m = (move as DealDamageAction);
                // One line per damage log entry; the target name stays plain text while the source
                // becomes a card link. Example: an entry with target Hero, damage 3 and source
                // card S gives "Hero takes 3 damage from" followed by a link to S.
                foreach(var s in m.DamageLogData.Select((kv)=> string.Format("{0} takes {1} damage from {2}", kv.TargetName,  kv.Damage, CreateCardLink(kv.SourceName))))
                    yield return AllignedMessage(s, logctx.PlayerId == gs.ActingPlayer.PlayerId);
            }
            else if (move is GainHealthAction)
            {
                var m = (move as GainHealthAction);
                // Same pattern for healing, reading Heal instead of Damage.
                foreach (var s in m.HealLogData.Select((kv) => string.Format("{0} gains {1} health from {2}", kv.TargetName, kv.Heal, CreateCardLink(kv.SourceName))))
                    yield return AllignedMessage(s, logctx.PlayerId == gs.ActingPlayer.PlayerId);
            }
            else
                yield return AllignedMessage(move.GetType().Name, logctx.PlayerId == gs.ActingPlayer.PlayerId);

        }
    }

}
