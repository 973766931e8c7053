/*
 * Drives a game from Lua scripts: Init builds a two-player AI game from compact hand descriptions,
 * and each action method turns a script request into a GameMove or a context call. Every result
 * replaces gameContext, so each later query and move sees the newest context. Lookups built as
 * Exceptional chains (PlayCard, ActivatePower, ChooseEffect and the targeting methods) reach
 * ExecuteMove, which rethrows a failed lookup as a ScriptRuntimeException that the Lua caller
 * receives as a script error. The targeting methods first check that the requested target is
 * offered by the pending effect and only then build the move.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using EpicServerCore;
using EpicCardsShared;
using qualenia.Functional;

#pragma warning disable 1998 // async method lacks 'await' operators and will run synchronously

namespace EpicServerCore
{
    [MoonSharpUserData]
    [System.Reflection.Obfuscation(ApplyToMembers = false, Exclude = true)]
    public class ScriptGame
    {
        /// <summary>
        /// Replaced after every move or pass. A ScriptGamePlayer built from this ScriptGame reads
        /// this field live.
        /// </summary>
        public GameContext gameContext;
        /// <summary>
        /// Handed to GameConfig in Init; it is null when the single-argument constructor was used.
        /// </summary>
        IXmlLoader _loader;

        public ScriptGame(GameContext context)
        {
            this.gameContext = context;
            _loader = null;
        }

        public ScriptGame(GameContext context, IXmlLoader loader)
        {
            this.gameContext = context;
            _loader = loader;
        }

        public void PassTillPhase(ScriptGamePlayer ini, GamePhaseEnum phase)
        {
            this.gameContext = this.gameContext.PassTillPhase(ini.GamePlayer, phase);
        }

        public void Pass()
        {
            this.gameContext = this.gameContext.Pass();
        }

        /// <summary>
        /// The pass type is stored on the initiative player first so that the following Pass runs
        /// with it.
        /// </summary>
        public void Pass(PassEnum passType)
        {
            this.gameContext = this.gameContext.WithState(s =>
            {
                return s.WithPlayer(s.InitiativePlayer.SetPassType(passType));
            });
            this.gameContext = this.gameContext.Pass();
        }

        public GameContextInputType GetInputType()
        {
            return gameContext.GetInput().InputType;
        }

        public GamePhaseEnum GetPhase()
        {
            return gameContext.State.Phase.Name;
        }

        /// <summary>
        /// Both players are AI-controlled and the config sets AutoPass. p1hand must be supplied
        /// because GetDeck reads its Length. When p2hand is null, player 2 reuses the same
        /// DeckOptions object as player 1.
        /// </summary>
        public void Init(string[] p1hand = null, string[] p2hand = null)
        {
            var state = new GameState(new com.belvaro.QualeniaRandom(), new GameConfig(_loader){AutoPass = true});
            var p1deck = GetDeck(p1hand);
            var p2deck = p2hand == null ? p1deck : GetDeck(p2hand);
            var charId = "MurderousNecromancer";
            var p1 = new GamePlayer(0, "p1", charId, "good1",
                                    p1deck, 30, 0);
            var charId2 = "Succubus";
            var p2 = new GamePlayer(1, "p2", charId2, "good1"
                                    , p2deck, 30, 0);
            p1.IsAi = true;
            p2.IsAi = true;
            this.gameContext = new GameContext(state, new[] { p1, p2 }).StartGame();
        }

        /// <summary>
        /// Each entry has the form "count stringId". Every entry adds 30 / hand.Length copies
        /// (integer division) of its card to the deck and count copies to the power list. For {"2
        /// A","1 B","3 C"} the deck gets 10 each of A, B and C, and the power list gets 2 A, 1 B
        /// and 3 C; four entries give 7 copies each, 28 in all. An empty array divides by zero, an
        /// unknown id makes First throw, and a non-numeric count makes Int32.Parse throw.
        /// </summary>
        private DeckOptions GetDeck(string[] hand)
        {
            var cpp = 30 / hand.Length;
            var cards = new List<DbCard>();
            var power = new List<DbCard>();
            foreach (var handCard in hand)
            {
                var splitString = handCard.Split(' ');
                for (int i = 0; i < cpp; i++)
                {
                    cards.Add(CardDatabase.Cards.First(c => c.stringId == splitString[1]));
                }
                for (int i = 0; i < Int32.Parse(splitString[0]); i++)
                {
                    power.Add(CardDatabase.Cards.First(c => c.stringId == splitString[1]));
                }
            }

            var deckOptions = new DeckOptions(Deck.FromSet(cards),
                                              power.Select(c => new DeckItem(c)).ToList())
            {
                //if you want to make sure the order doesn't change
                Shuffle = false
            };
            return deckOptions;
        }
        
        public void ExecuteMove(GameMove m)
        {
            this.gameContext = m.Execute(this.gameContext);
        }

        /// <summary>
        /// Used for moves built through Exceptional lookups. On success the move executes and
        /// replaces gameContext; on failure its message is rethrown as ScriptRuntimeException.
        /// Calls that pass an already-built GameMove bind to the public overload instead.
        /// </summary>
        void ExecuteMove<T>(Exceptional<T> m)
            where T : GameMove
        {
            m.MatchAction(move =>
            {
                this.gameContext = move.Execute(this.gameContext);
            },
                          ex =>
                              {
                                  throw new ScriptRuntimeException(ex.Message);
                              });
        }

        public void PlayCard(string cardname)
        {
            // Only cards whose CanPlay flag is set are considered, and the first one with the
            // given StringId is used.
            var exAction = this.gameContext.GetFirstActionCard(c => c.CanPlay && c.Card.StringId == cardname);
            var moveAction = exAction.Select(ac => new PlayCardMove(ac.Card.Id));
            this.ExecuteMove(moveAction);
        }

        /// <summary>
        /// Passes false as the move's flag; DeclareAttackersSeparate is identical except that it
        /// passes true.
        /// </summary>
        public void DeclareAttackers(ScriptCard[] attackers)
        {
            var cardlist = attackers.Select(a => a.cardId).ToList();
            var move = new DeclareAttackersMove(cardlist, false);
            ExecuteMove(move);
        }

        /// <summary>
        /// Only the first blocker is checked. If any combatant of the opponent of that card's
        /// controller cannot be blocked by it, the method returns without declaring anything. An
        /// empty array makes First throw.
        /// </summary>
        public void DeclareBlockers(ScriptCard[] blockers)
        {
            var card = this.gameContext.State.GetCard<GameCard>(blockers.First().cardId);
            if (!this.gameContext.State.GetCombatants(this.gameContext.State.OtherPlayer(card.ControllerId(this.gameContext.State)).PlayerId).All(c => c.CanBeBlockedBy(this.gameContext.State, card)))
                return;
            var move = new DeclareBlockersMove(blockers.Select(b => b.cardId).ToList(),
                                               0f);
            ExecuteMove(move);
        }

        public void DeclareAttackersSeparate(ScriptCard[] attackers)
        {
            var cardlist = attackers.Select(a => a.cardId).ToList();
            var move = new DeclareAttackersMove(cardlist, true);
            ExecuteMove(move);
        }

        public void ActivatePower(ScriptCard target, string powerDesc)
        {
            var input = this.gameContext.GetCardInput();
            // The card must allow power use and match the target's StringId. The power is then
            // chosen by matching powerDesc within its Description, and a failed lookup at either
            // step reaches ExecuteMove's failure handler.
            var actionCard = input.SelectMany(i => i.Actions.SelectSingle(a => a.CanUsePowers && a.Card.StringId == target.StringId));
            var power = actionCard.SelectMany(a => a.Powers.SelectSingle(p => p.Description.ContainsLower(powerDesc)));
            var moveAction = power.Select(p => new PlayPowerMove(p.Id));
            this.ExecuteMove(moveAction);
        }

        public void ChooseEffect(string sourceid, string choiceDesc)
        {
            var effquestion = this.gameContext.GetEffectInput();
            var effectInfo = effquestion.SelectMany(i => i.EffectQueue.SelectSingle(e=>e.SourceStringId == sourceid && e is ChoiceEffectInfo));
            var choiceEffect = effectInfo.Select(c => c as ChoiceEffectInfo);
            // Choices are paired with their position before filtering, so the move carries the
            // original index: for choices [X unavailable, Y available] and a choiceDesc matching
            // Y, index 1 is sent.
            var moveAction = choiceEffect.Bind(eff => eff.Choices.Select((c,i)=>new {choice=c,idx=i}).SelectSingle(t => t.choice.Available && t.choice.Description.ContainsLower(choiceDesc)).Select(t=>new ResolveChoiceEffectMove(eff.Id, t.idx)));
            this.ExecuteMove(moveAction);
        }

        public void Discard(TargetSelectorPlayerEnum p, int count)
        {
            // The count and player selector go straight into a DiscardMove, with no lookup
            // beforehand.
            var move = new DiscardMove(count, p);
            ExecuteMove(move);
        }

        public void Draw(TargetSelectorPlayerEnum p, int count)
        {
            // Unlike the other actions, this calls DrawCards on the context directly instead of
            // executing a GameMove. The selector is first resolved to a player id against the
            // current state.
            gameContext = gameContext.DrawCards(GameState_TargetSelectorPlayer.GetPlayer(gameContext.State, p).PlayerId,count);
        }

        public void SelectTarget(string sourceid, ScriptCard target)
        {
            var effquestion = this.gameContext.GetEffectInput();
            var effectInfo = effquestion.SelectMany(i => i.EffectQueue.SelectSingle(e=>e.SourceStringId == sourceid && e is TargetedEffectInfo));
            var targetEffect = effectInfo.Select(c => c as TargetedEffectInfo);
            // Runs only as a check: a missing effect, or a target not listed in eff.Targets,
            // throws here before any move is built.
            targetEffect.MatchAction(eff=>
                                     {
                                         if (!eff.Targets.Any(t => t.Id == target.cardId))
                                         {
                                             throw new ScriptRuntimeException("Target not valid");
                                         }
                                     },
                                     ex =>
                                     {
                                         throw new ScriptRuntimeException(string.Format("Unable to find targeted effect: {0}", ex.Message));
                                     });
            // Builds a one-element target list of kind Card for the chosen card.
            var moveAction = targetEffect.Select(eff =>
                                                 new ResolveTargetedEffectMove(eff.Id,
                                                                               new[]
                                                                               {
                                                                                   new EffectTarget(target.cardId,
                                                                                                    TargetType.Card)
                                                                               }.ToList()));
            this.ExecuteMove(moveAction);
        }

        public void SelectTarget(string sourceid, ScriptCard target, string effectDesc)
        {
            var effquestion = this.gameContext.GetEffectInput();
            // Works like the two-argument overload but also requires the effect Description to
            // contain effectDesc. It uses ordinary case-sensitive string.Contains rather than
            // ContainsLower.
            var effectInfo = effquestion.SelectMany(i => i.EffectQueue.SelectSingle(e=>e.SourceStringId == sourceid && e.Description.Contains(effectDesc) && e is TargetedEffectInfo));
            var targetEffect = effectInfo.Select(c => c as TargetedEffectInfo);
            targetEffect.MatchAction(eff=>
                                     {
                                         if (!eff.Targets.Any(t => t.Id == target.cardId))
                                         {
                                             throw new ScriptRuntimeException("Target not valid");
                                         }
                                     },
                                     ex =>
                                     {
                                         throw new ScriptRuntimeException(string.Format("Unable to find targeted effect: {0}", ex.Message));
                                     });
            var moveAction = targetEffect.Select(eff =>
                                                 new ResolveTargetedEffectMove(eff.Id,
                                                                               new[]
                                                                               {
                                                                                   new EffectTarget(target.cardId,
                                                                                                    TargetType.Card)
                                                                               }.ToList()));
            this.ExecuteMove(moveAction);
        }
        
        public void SelectTargetPlayer(string sourceid, TargetSelectorPlayerEnum player)
        {
            // The selector is resolved to a player id before the lookup. That id is checked
            // against the same Targets list used for cards but is sent with TargetType.Player.
            var playerId = GameState_TargetSelectorPlayer.GetPlayer(gameContext.State, player).PlayerId;
            var effquestion = this.gameContext.GetEffectInput();
            var effectInfo = effquestion.SelectMany(i => i.EffectQueue.SelectSingle(e=>e.SourceStringId == sourceid && e is TargetedEffectInfo));
            var targetEffect = effectInfo.Select(c => c as TargetedEffectInfo);
            targetEffect.MatchAction(eff=>
                                     {
                                         if (!eff.Targets.Where(t=>t.Id == playerId).Any())
                                         {
                                             throw new ScriptRuntimeException("Target not valid");
                                         }
                                     },
                                     ex =>
                                     {
                                         throw new ScriptRuntimeException(string.Format("Unable to find targeted effect: {0}", ex.Message));
                                     });
            var moveAction = targetEffect.Select(eff =>
                                                 new ResolveTargetedEffectMove(eff.Id,
                                                                               new[]
                                                                               {
                                                                                   new EffectTarget(playerId,
                                                                                                    TargetType.Player)
                                                                               }.ToList()));
            this.ExecuteMove(moveAction);
        }

        public void SelectTargets(string sourceid, ScriptCard[] targets)
        {
            var effquestion = this.gameContext.GetEffectInput();
            var effectInfo = effquestion.SelectMany(i => i.EffectQueue.SelectSingle(e=>e.SourceStringId == sourceid && e is TargetedEffectInfo));
            var targetEffect = effectInfo.Select(c => c as TargetedEffectInfo);
            targetEffect.MatchAction(eff=>
                                     {
                                         // Except yields requested ids absent from the offered
                                         // targets: requesting {5,7} when {5,6} are offered leaves
                                         // {7} and throws. Because it compares as sets, an empty
                                         // array passes, and duplicates pass the check while each
                                         // copy still goes into the move's target list.
                                         if (targets.Select(t=>t.cardId).Except(eff.Targets.Select(t=>t.Id)).Any())
                                         {
                                             throw new ScriptRuntimeException("Target not valid");
                                         }
                                     },
                                     ex =>
                                     {
                                         throw new ScriptRuntimeException(string.Format("Unable to find targeted effect: {0}", ex.Message));
                                     });
            var moveAction = targetEffect.Select(eff =>
                                                 new ResolveTargetedEffectMove(eff.Id,
                                                                               targets.Select(t=>new EffectTarget(t.cardId,
                                                                                                    TargetType.Card)).ToList()));
            this.ExecuteMove(moveAction);
        }
    }
}
