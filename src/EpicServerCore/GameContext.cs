/*
 * Wraps an immutable GameState together with an ordered log of ViewActions and a queue of pending
 * EffectInputs, and offers game operations such as drawing, starting turns, breaking, banishing,
 * playing cards and powers, declaring attackers and blockers, and expiring properties. These
 * operations return a new GameContext rather than changing this one. State changes go through
 * SetState or the WithState overloads, which build a fresh context carrying the same action log
 * and inputs; AddAction appends to the log the same way. Multi-step operations thread a local
 * context variable through each step, so every step sees the previous step's result. Many public
 * entry points finish with ResolveContinuousEffects and ResolveEffectsQueue. Callers must keep the
 * returned context, because results are not written back into the receiver.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;

namespace EpicServerCore
{
    /// <summary>
    /// The immutable game context to be used in the context monad.
    /// Stores the whole game state and the list of ViewActions performed on the state.
    /// Some reference members/methods are immutable.
    /// </summary>
    public class GameContext
    {
        //Data
        /// <summary>
        /// The current game state, includes player info, card info, cards on the table, etc. Immutable.
        /// </summary>
        public readonly GameState State;

        /// <summary>
        /// The list of actions to be executed, immutable.
        /// Matching a game state to a list of ViewActions should produce the same game state we are currentlly in.
        /// Therefore we can save/load games without saving the game state itself.
        /// </summary>
        private ImmutableList<ViewAction> mMoves = ImmutableList<ViewAction>.Empty;

        /// <summary>
        /// Queue of pending effect inputs, consumed front first by GetEffectInput. SetState,
        /// AddAction, RemoveAction and ClearActions carry it forward. The copy constructor that
        /// takes another GameContext does not, so it starts empty there.
        /// </summary>
        private ImmutableList<EffectInput> _inputs = ImmutableList<EffectInput>.Empty;

        /// <summary>
        /// The logging system.
        /// </summary>
        private QualeniaLog mLogger;

        #region Constructors

        /// <summary>
        /// Constructs a new game context with the given game state as the state.
        /// </summary>
        public GameContext(GameState state)
        {
            // The action log and input queue keep their empty initial values.
            State = state;
        }

        /// <summary>
        /// Constructs a new game context with state as the 
        /// the passed state, the set of players added, and a starting player and sets the initial state.
        /// </summary>
        public GameContext(GameState state, IEnumerable<GamePlayer> players)
        {
            // Players are added one at a time, so each WithPlayer call sees the players added
            // before it.
            State = state;
            foreach (GamePlayer player in players) State = State.WithPlayer(player);

            // -1 marks that no player has set IsFirst yet.
            var startingPlayer = -1;
            // Only the first player in list order with IsFirst is taken; any later flagged players
            // are ignored.
            for (var i = 0; i < State.Players.Count(); i++)
            {
                if (!State.Players[i].IsFirst) continue;
                startingPlayer = i;
                break;
            }

            // When no player is flagged, the starting index comes from the state's own Random
            // source, so a seeded state picks the same player again.
            if (startingPlayer == -1) startingPlayer = State.Random.Range(State.Players.Count());

            // The turn opens with no action taken yet, and the current player is stored by
            // PlayerId rather than by list index.
            State = State.SetActionTaken(false).SetCurrentPlayer(State.Players[startingPlayer].PlayerId);
        }

        /// <summary>
        /// Shared by SetState, AddAction and the input methods so that the log and the input queue
        /// travel with every new state. The inputs are copied into a fresh immutable list.
        /// </summary>
        private GameContext(GameState state, ImmutableList<ViewAction> moves, IEnumerable<EffectInput> effectInputs)
        {
            State = state;
            mMoves = moves;
            // AddRange accepts any enumerable, so a caller's List passed to SetEffectInputs is
            // snapshotted here and later changes to that list are not seen.
            _inputs = ImmutableList<EffectInput>.Empty.AddRange(effectInputs);
        }

        /// <summary>
        /// Constructor to create a modified game context from another.
        /// moves will be copied unless specified.
        /// </summary>
        public GameContext(GameContext gameContext, ImmutableList<ViewAction> moves = null)
        {
            // The logger and the pending effect inputs are not copied.
            State = gameContext.State;
            // Reading gameContext.Actions prunes that context's log as a side effect before the
            // list is shared with this copy.
            mMoves = moves ?? gameContext.Actions;
        }
        #endregion

        #region LOGGING

        /// <summary>
        /// Returns the logger. Will init if called and it hasn't been init'd.
        /// </summary>
        public QualeniaLog Logger
        {
            // Created on first access for each instance. Contexts derived through SetState or
            // AddAction do not copy mLogger, so each new context fetches the log again when it is
            // used.
            get
            {
                if (mLogger == null) mLogger = QualeniaLogger.GetLog("EpicServerCore");
                return mLogger;
            }
        }
        #endregion

        #region Public QUERY methods

        /// <summary>
        /// Returns the list of ViewActions, dropping SetCardsActions that are made redundant by later ones.
        /// </summary>
        public ImmutableList<ViewAction> Actions
        {
            // Scans the log from newest to oldest. A SetCardsAction is dropped when a newer
            // SetCardsAction already kept in the scan matches it under SetCardsAction's
            // two-argument Equals, with no barrier between them. A barrier is a MoveCardsAction or
            // a SetCardsAction containing a card in combat. The removals are written into mMoves,
            // so reading this property changes the stored log.
            get
            {
                // Guards the case where a null list was passed through the private constructor.
                if (mMoves == null) return ImmutableList<ViewAction>.Empty;
                var list = new List<ViewAction>();
                // ImmutableList.Reverse returns a separate reversed list, so reassigning mMoves
                // inside the loop does not disturb this iteration.
                foreach (var action in mMoves.Reverse())
                {
                    // Example: for the log Set(A), Move, Set(A), the newer Set(A) is kept, the
                    // Move clears the kept list, and the older Set(A) is therefore kept as well.
                    if (action is MoveCardsAction ||
                        action is SetCardsAction && ((action as SetCardsAction).Cards.Any(c => c.IsInCombat())))
                    {
                        // A barrier clears the list of kept actions. A combat SetCardsAction is
                        // then checked against the empty list and kept, and it becomes the first
                        // entry of the new segment.
                        list.Clear();
                    }

                    // Only SetCardsActions are candidates for removal; every other action stays in
                    // the log.
                    if (!(action is SetCardsAction)) continue;
                    var setCardsAction = (action as SetCardsAction);
                    var prev = list.OfType<SetCardsAction>()
                            .Any(ac => ac.Equals(ac, setCardsAction));
                    if (!prev)
                    {
                        list.Add(action);
                    }
                    else
                    {
                        // ImmutableList.Remove drops the first element that equals action,
                        // searching from the oldest end.
                        mMoves = mMoves.Remove(action);
                    }

                }

                return mMoves;
            }
        }
        #endregion

        #region Public state modification (MONAD)

        /// <summary>
        /// executes the passed function on the current game state and returns a new game context with the updatecd game state attached.
        /// </summary>
        public GameContext WithState(Func<GameState, GameState> func)
        {
            // func receives this context's State and must return the new state; the log and inputs
            // are carried over unchanged.
            return SetState(func(State));
        }

        /// <summary>
        /// executes the passed function only if the predicate passed on the current game state and returns a new game context with the updatecd game state attached.
        /// </summary>
        public GameContext WithState(Func<GameState, GameState> func, Predicate<GameState> predicate)
        {
            // When the predicate fails, the same instance is returned and func is not called at
            // all.
            return predicate(State) ? SetState(func(State)) : this;
        }

        /// <summary>
        /// directly sets the game context attached state
        /// </summary>
        public GameContext WithState(GameState state)
        {
            // Replaces the state outright, with no check against the current one.
            return SetState(state);
        }
        #endregion

        #region Card state modification

        /// <summary>
        /// Executes the transition of moving a group of cards from one location to another given the passed parameters
        /// </summary>
        public GameContext MoveCards(List<GameCard> cards, CardLocation dest, MoveCardReason reason, bool bottom = false)
        {
            // An empty list returns this context, which also avoids calling First on an empty
            // sequence.
            if (!cards.Any()) return this;
            // The transit is chosen from the first card's source location only, so all cards
            // passed together are expected to share one location. Break groups its cards per owner
            // before calling this.
            var transit = CardTransit.GetTransit(cards.First().Location);
            return transit.Execute(this, cards, dest, reason, bottom);
        }

        /// <summary>
        /// Single-card form of MoveCards. It also forwards ignoreInPlayTriggers, which the list
        /// form does not pass.
        /// </summary>
        public GameContext MoveCard(GameCard c, CardLocation dest, MoveCardReason reason, bool bottom = false, bool ignoreInPlayTriggers = false)
        {
            // The transit is picked by the card's current location, so c must reflect where the
            // card is now.
            var transit = CardTransit.GetTransit(c.Location);
            var list = new List<GameCard> { c };
            return transit.Execute(this, list, dest, reason, bottom, ignoreInPlayTriggers);
        }
        #endregion

        #region GAME FUNCTIONS

        public override string ToString()
        {
            // Only the state is printed; the action log and inputs are not included.
            return State.ToString();
        }

        /// <summary>
        /// Indexes Players[0] and Players[1] directly, so two players must already be in the state.
        /// </summary>
        private GameContext InitUi()
        {
            // One InitUiAction per player. Each lists that player's data first and the opponent's
            // second, both requested with the flag true.
            return AddAction(new InitUiAction(State.GetPlayerData(State.Players[0].PlayerId, true), State.GetPlayerData(State.Players[1].PlayerId, true)))
                .AddAction(new InitUiAction(State.GetPlayerData(State.Players[1].PlayerId, true), State.GetPlayerData(State.Players[0].PlayerId, true)));
        }

        /// <summary>
        /// Moves count cards one at a time from the player's deck to hand, then records one
        /// SetPlayerAction and one MoveCardsAction with reason Draw covering every card drawn.
        /// </summary>
        public GameContext DrawCards(int playerId, int count)
        {
            var cards = new List<CardData>();
            // Local context threaded through the loop so each draw sees the deck after the
            // previous draw.
            GameContext gameContext = this;
            for (var i = 0; i < count; i++)
            {
                GamePlayer player = gameContext.State.GetPlayer(playerId);
                // Counted afresh on each iteration. Example: with 2 cards in the deck and count 3,
                // the third iteration sees 0.
                int deckCount = gameContext.State.CountCards(CardLocation.Deck, player.PlayerId);

                //if there are no cards the player loses
                if (deckCount == 0) return WithState(State.EndGame(State.OtherPlayer(playerId).PlayerId, EndGameReason.DeckEmpty));

                // The drawn card is the last card that GetCards returns for the deck.
                GameCard card = gameContext.State.GetCards(CardLocation.Deck, player.PlayerId).Last();
                var newCard = card.SetLocation(CardLocation.Hand);
                // Removing the old card and adding the relocated copy replaces it in the state.
                gameContext = gameContext.SetState(gameContext.State.RemoveCard(card).AddCard(newCard));
                // CardData is taken from the state after the move, so the view data shows the card
                // in hand.
                cards.Add(newCard.CardData(gameContext.State));
            }

            // The player's data is recorded before the draw itself so the view updates the player
            // before the cards arrive.
            gameContext = gameContext.AddAction(new SetPlayerAction(gameContext.State.GetPlayerData(playerId)));
            return gameContext.AddAction(new MoveCardsAction(cards.ToArray(), MoveCardReason.Draw));
        }

        /// <summary>
        /// Starts a new turn. Resets the gold of both players.
        /// </summary>
        public GameContext StartTurn()
        {
            // Captured before anything changes so that the draw, readying, triggers and initiative
            // below all target the player whose turn starts.
            var current = State.CurrentPlayer.PlayerId;
            // Each player's untyped gold is reset to 1, and the Evil, Good, Sage and Wild gold to
            // 0. The current player is handled first and NextPlayer second.
            GameContext gameState = SetState(State.WithPlayer(State.CurrentPlayer.SetGold(1, String.Empty)));
            gameState = gameState.WithState(s => s.WithPlayer(s.CurrentPlayer.SetGold(0, "Evil")));
            gameState = gameState.WithState(s => s.WithPlayer(s.CurrentPlayer.SetGold(0, "Good")));
            gameState = gameState.WithState(s => s.WithPlayer(s.CurrentPlayer.SetGold(0, "Sage")));
            gameState = gameState.WithState(s => s.WithPlayer(s.CurrentPlayer.SetGold(0, "Wild")));
            gameState = gameState.WithState(s => s.WithPlayer(s.NextPlayer.SetGold(1, String.Empty)));
            gameState = gameState.WithState(s => s.WithPlayer(s.NextPlayer.SetGold(0, "Evil")));
            gameState = gameState.WithState(s => s.WithPlayer(s.NextPlayer.SetGold(0, "Good")));
            gameState = gameState.WithState(s => s.WithPlayer(s.NextPlayer.SetGold(0, "Sage")));
            gameState = gameState.WithState(s => s.WithPlayer(s.NextPlayer.SetGold(0, "Wild")));
            // The draw is skipped while TurnNumber is 0, so the first turn starts without a draw.
            if (gameState.State.CurrentPlayer.TurnNumber > 0)
            {
                gameState = gameState.DrawCards(current, 1);
            }

            // Readies every in-play card controlled by the current player to Prepared. The cast
            // assumes all those cards are Champions.
            gameState = gameState.WithState(s => s.WithCards(c => ((Champion)c).SetPosition(CardPosition.Prepared)
                , c => c.Location == CardLocation.InPlay && c.ControllerId(s) == current));
            // TillStartOfTurn properties and buffs expire before the start-of-turn triggers fire,
            // so those triggers do not see them.
            gameState = gameState.ExpireProperties(gameState.State.CurrentPlayer, BuffTiming.TillStartOfTurn);
            // Discard triggers are resolved before in-play triggers, and both are limited to the
            // current player's cards.
            gameState = gameState.DoTriggers(gameState.State.GetCards(CardLocation.Discard, current), TriggerTime.StartOfYourTurn);
            gameState = gameState.DoTriggers(gameState.State.GetCards(CardLocation.InPlay, current), TriggerTime.StartOfYourTurn);

            // The current player takes the initiative before Righteous healing and queued effects
            // are resolved.
            gameState = gameState.SetState(gameState.State.SetInitiativePlayer(current));
            gameState = gameState.ResolveRighteous();
            // Both players' data is sent after healing so the view shows the updated health. The
            // effect queue is resolved before continuous effects are recalculated.
            gameState = gameState.AddAction(new SetPlayerAction(gameState.State.GetPlayerData(gameState.State.Players[0].PlayerId)))
                .AddAction(new SetPlayerAction(gameState.State.GetPlayerData(gameState.State.Players[1].PlayerId)))
                .ResolveEffectsQueue();
            return gameState.ResolveContinuousEffects();
        }

        /// <summary>
        /// break the passed cards.
        /// does trigger
        /// moves them to discard
        /// </summary>
        public GameContext Break(IEnumerable<GameCard> cards)
        {
            // Pairs each card's owner with the card as re-read after the BrokenThisTurn property
            // was added.
            var breakDataList = new List<KeyValuePair<int, GameCard>>();
            GameContext gameContext = this;
            // Unbreakable is checked against the state as it was when Break was called.
            foreach (GameCard c in cards.Where(c => !c.Is(State, "Unbreakable")))
            {
                gameContext = gameContext.AddCardProperty(CardProperties.Get(c.Id, "BrokenThisTurn"));
                GameCard card = gameContext.State.GetCard<GameCard>(c.Id);

                breakDataList.Add(new KeyValuePair<int, GameCard>(c.OwnerId, card));
            }
            // When every card was Unbreakable or the list was empty, the result is this context
            // with nothing added.
            if (!breakDataList.Any()) return gameContext;

            foreach (var kvp in breakDataList)
            {
                // ThisChampionBroken fires while the cards are still at their original location,
                // so in-play triggered abilities of the broken cards can still run.
                gameContext = gameContext.DoTriggers(kvp.Value, TriggerTime.ThisChampionBroken);
            }
            // Cards are moved in one batch per owner, because MoveCards chooses its transit from a
            // single group's first card.
            foreach (IGrouping<int, GameCard> group in breakDataList.ToLookup<KeyValuePair<int, GameCard>, int, GameCard>((kvp => kvp.Key), (kvp => kvp.Value)))
                gameContext = gameContext.MoveCards(group.ToList<GameCard>(), CardLocation.Discard, MoveCardReason.Break);

            foreach (var kvp in breakDataList)
            {
                // After the move, all cards are given either ZombieIsBroken or NonZombieIsBroken
                // once per broken card, depending on whether that card has Zombie. Example:
                // breaking two non-Zombie cards fires NonZombieIsBroken twice.
                gameContext = gameContext.DoTriggers(gameContext.State.AllCards, kvp.Value.Is(gameContext.State, "Zombie") ? TriggerTime.ZombieIsBroken : TriggerTime.NonZombieIsBroken);
            }
            return gameContext;
        }

        /// <summary>
        /// Single-card break. Unlike the list form, it moves the card before firing
        /// ThisChampionBroken and can fire ChampionIsBroken.
        /// </summary>
        public GameContext Break(GameCard card, bool pushBrokenTrigger = true)
        {
            // An Unbreakable card returns this context unchanged, with no property, move or
            // trigger.
            if (card.Is(State, "Unbreakable")) return this;

            GameContext gameState = this;
            gameState = gameState.AddCardProperty(CardProperties.Get(card.Id, "BrokenThisTurn"));
            gameState = gameState.MoveCard(card, CardLocation.Discard, MoveCardReason.Break);

            // DoTriggers re-reads the card, which is now in discard, so only abilities marked
            // ActiveInDiscardOnly can respond to ThisChampionBroken here.
            gameState = gameState.DoTriggers(card, TriggerTime.ThisChampionBroken);
            // With pushBrokenTrigger false, only the broken card's own trigger runs; the global
            // broken triggers are skipped.
            if (pushBrokenTrigger)
            {
                // NonZombieIsBroken fires only for a non-Zombie card, and ChampionIsBroken fires
                // in both cases after it.
                if (!card.Is(gameState.State, "Zombie")) gameState = gameState.DoTriggers(gameState.State.AllCards, TriggerTime.NonZombieIsBroken);
                gameState = gameState.DoTriggers(gameState.State.AllCards, TriggerTime.ChampionIsBroken);
            }
            return gameState;
        }

        /// <summary>
        /// banishes the specified cards, moves them to the deck.
        /// </summary>
        public GameContext Banish(List<GameCard> cards)
        {
            // Unbanishable cards are left where they are, and the rest are grouped by owner so
            // that each group goes to its owner's deck.
            IEnumerable<IGrouping<int, GameCard>> cardsGrouped =
                cards.Where(c => !c.Is(State, "Unbanishable")).GroupBy(x => x.OwnerId);
            GameContext gameState = this;
            foreach (IGrouping<int, GameCard> group in cardsGrouped)
            {
                // The true flag places the banished cards at the bottom of the deck.
                gameState = gameState.MoveCards(group.ToList(), CardLocation.Deck, MoveCardReason.Banish, true);
                // The owner's data is sent after their group moves so the view shows the new deck
                // contents.
                gameState = gameState.AddAction(new SetPlayerAction(gameState.State.GetPlayerData(group.Key)));
            }
            // Continuous effects are recalculated once, after every group has moved.
            return gameState.ResolveContinuousEffects();
        }

        /// <summary>
        /// resolves triggers for all cards in list for the given trigger
        /// </summary>
        public GameContext DoTriggers(IEnumerable<GameCard> cards, TriggerTime time)
        {
            GameContext gameContext = this;
            // Pre-filters to cards that have a triggered ability for this time whose conditions
            // all hold. Conditions are checked against this context's State as it was at the start
            // of the call, not against the state left by earlier triggers in the loop.
            foreach (GameCard c in cards.Where(
                (c =>
                    c.Abilities.OfType<TriggeredAbility>().Any(t => t.TriggerTime.Contains(time) && t.Conditions.All(cnd => cnd.IsMet(c, State))))))
                gameContext = gameContext.DoTriggers(c, time);
            // With no matching cards this is the same instance.
            return gameContext;
        }

        //resolves all triggers attached to the given card.
        public GameContext DoTriggers(GameCard card, TriggerTime time)
        {
            GameContext gameContext = this;
            // The card is re-read by id, so the location and abilities used below come from the
            // current state rather than from the caller's copy.
            card = gameContext.State.GetCard<GameCard>(card.Id);
            // A card no longer in the state triggers nothing.
            if (card == null)
                return gameContext;
            foreach (Ability ability in card.Abilities)
            {
                if (!(ability is TriggeredAbility))
                    continue;
                var triggered = ability as TriggeredAbility;
                if (!triggered.TriggerTime.Contains(time))
                    continue;
                // Abilities marked ActiveInDiscardOnly work only from discard; every other
                // triggered ability works only from play. A card in hand or deck therefore fires
                // nothing.
                if (triggered.ActiveInDiscardOnly && card.Location != CardLocation.Discard)
                    continue;
                if (!triggered.ActiveInDiscardOnly && card.Location != CardLocation.InPlay)
                    continue;
                // Activations are threaded, so later abilities on the same card see the results of
                // earlier ones. Conditions are not checked here.
                gameContext = triggered.Activate(gameContext, card);
            }
            return gameContext;
        }

        /// <summary>
        /// adds all righteous to the current player, resolves righteous restore for all others.
        /// </summary>
        public GameContext ResolveRighteous()
        {
            // Runs for every player that has heal data, not only the current one.
            GameContext gameContext = this;
            foreach (GamePlayer player in gameContext.State.Players)
            {
                int id = player.PlayerId;
                if (!gameContext.State.HealData.Any(d => d.PlayerId == id)) continue;
                // Sums every heal entry for the player. Example: entries of 2 and 3 give a single
                // heal of 5.
                int heal = gameContext.State.HealData.Where(c => c.PlayerId == id).Sum(c => c.Heal);
                var targets = new Dictionary<EffectTarget, int> { { new EffectTarget(player), heal } };
                // The view action lists only the entries whose TargetStringId is empty, while the
                // heal amount above includes all of the player's entries.
                gameContext =
                    gameContext.AddAction(
                        new GainHealthAction(targets, gameContext.State.HealData.Where(l => String.IsNullOrEmpty(l.TargetStringId) && l.PlayerId == id).ToList(), String.Empty));
                // Health is added to the player object read at the start of the loop, and the
                // player's Righteous data is then cleared.
                gameContext = gameContext.SetState(gameContext.State.WithPlayer(player.AddHealth(heal)).ClearRighteousRestore(id));
                // Every player who has heal data is handled in the same call.
                gameContext = gameContext.AddAction(new SetPlayerAction(gameContext.State.GetPlayerData(id)));
            }
            return gameContext;
        }

        /// <summary>
        /// break all champions that have less health than their damage
        /// </summary>
        public GameContext ResolveDamageResults(List<Champion> champions, bool combatEnd = false)
        {
            // Re-reads each champion, collects the broken ones, and at combat end expends
            // surviving attackers. The collected champions are then broken together in one Break
            // call.
            GameContext gameContext = this;
            var toBreak = new List<Champion>();
            foreach (Champion c in champions)
            {
                Champion card = gameContext.State.GetCard<Champion>(c.Id);
                // A champion no longer in the state is skipped.
                if (card == null) continue;
                bool broken = card.IsBroken(gameContext.State);
                if (broken) toBreak.Add(card);

                // The phase test reads this context's State, that is, the phase when the call was
                // made.
                if (combatEnd && !broken && card.IsCombatant(gameContext.State)
                    && State.Phase.Is(GamePhaseEnum.Assign_Damage_Opp))
                {
                    // Only cards with the Attacker property are expended. Other surviving
                    // combatants are written back unchanged.
                    GameCard expend = card.Is(gameContext.State, "Attacker") ? card.SetPosition(CardPosition.Expended) : card;
                    gameContext = gameContext.SetState(gameContext.State.SetCard(expend));
                }
            }
            // TillEndOfCombat properties and buffs expire for the champions that survived and are
            // still combatants, with the state after the expend step applied.
            if (combatEnd) gameContext = gameContext.ExpireProperties(champions.Where(c=> !c.IsBroken(gameContext.State) && c.IsCombatant(gameContext.State)).Cast<GameCard>(), BuffTiming.TillEndOfCombat);

            // When nothing broke, continuous effects are not recalculated here.
            if (!toBreak.Any()) return gameContext;
            gameContext = gameContext.Break(toBreak);
            return gameContext.ResolveContinuousEffects();
        }

        #endregion

        #region Listing

        /// <summary>
        /// The single point through which the state is replaced: the action log and input queue are
        /// kept, and the logger is not.
        /// </summary>
        private GameContext SetState(GameState state)
        {
            return new GameContext(state, mMoves, _inputs);
        }

        /// <summary>
        /// Retrieves card data of a card.
        /// </summary>
        public CardData GetCardData(int cardId)
        {
            // Card data is built against this context's State, so it reflects current buffs and
            // properties.
            return State.GetCard<GameCard>(cardId).CardData(State);
        }

        /// <summary>
        /// Returns card data of a set of card ids.
        /// </summary>
        public IEnumerable<CardData> GetCardsData(IEnumerable<int> cardIds)
        {
            // The selection is lazy, so each card is looked up when the result is enumerated.
            return cardIds.Select(cid => State.GetCard<GameCard>(cid).CardData(State));
        }
        #endregion

        #region CARD PROPERTIES

        /// <summary>
        /// Applies the per-player expiry to every player in turn.
        /// </summary>
        public GameContext ExpireProperties(BuffTiming timing)
        {
            GameContext gameContext = this;
            foreach (GamePlayer player in gameContext.State.Players)
                gameContext = gameContext.ExpireProperties(player, timing);
            return gameContext;
        }

        /// <summary>
        /// Removes the card's properties with the given LifeTime, except those whose Duration is
        /// Permanent, then sends the card's new data.
        /// </summary>
        public GameContext ExpireLifeTime(int cardId, PropertyLifeTime lifeTime)
        {
            GameContext context = RemoveCardProperties(State.CardProperties.AllProperties(cardId)
                .Where(p => p.LifeTime == lifeTime && p.Duration != BuffTiming.Permanent));

            return context.AddAction(new SetCardsAction(context.GetCardData(cardId)));
        }

        public GameContext ExpireProperties(int cardId, BuffTiming timing, bool addAction = true)
        {
            // Matches on Duration only, so Permanent properties go as well when Permanent is
            // passed as the timing.
            IEnumerable<CardProperty> expiredProperties = State.CardProperties.AllProperties(cardId).Where(p => p.Duration == timing);
            // Buffs with this timing are removed only when their OwnerId equals the card id.
            GameContext context = RemoveCardProperties(expiredProperties).RemoveCardBuffs(timing, b => b.OwnerId == cardId);
            // The list overload passes false here so that it can send one combined SetCardsAction
            // instead of one per card.
            return addAction ? context.AddAction(new SetCardsAction(context.GetCardData(cardId))) : context;
        }

        public GameContext ExpireProperties(IEnumerable<GameCard> cards, BuffTiming timing)
        {
            GameContext gameContext = this;
            var setCardAction = new List<CardData>();
            foreach (GameCard card in cards)
            {
                int id = card.Id;
                gameContext = gameContext.ExpireProperties(id, timing, false);
                // Repeats the buff removal already done inside ExpireProperties(int,...), which
                // leaves nothing further to remove for that timing and owner.
                gameContext = gameContext.RemoveCardBuffs(timing, b => b.OwnerId == id);
                //no new card Data for cards in the deck (for now)
                if (card.Location != CardLocation.Deck)
                {
                    setCardAction.Add(gameContext.GetCardData(id));
                }

            }
            // One SetCardsAction is added even when no card qualified, in which case its array is
            // empty.
            return gameContext.AddAction(new SetCardsAction(setCardAction.ToArray()));
        }

        /// <summary>
        /// expires the properties of the player and of the player's cards with the given timing
        /// </summary>
        public GameContext ExpireProperties(GamePlayer player, BuffTiming timing)
        {
            // Cards are processed zone by zone: hand, play, discard and then deck. Each zone is
            // read from the state left by the previous zone.
            GameContext gameContext = ExpireProperties(State.GetCards(CardLocation.Hand, player.PlayerId), timing);
            gameContext = gameContext.ExpireProperties(gameContext.State.GetCards(CardLocation.InPlay, player.PlayerId), timing);
            gameContext = gameContext.ExpireProperties(gameContext.State.GetCards(CardLocation.Discard, player.PlayerId), timing);
            gameContext = gameContext.ExpireProperties(gameContext.State.GetCards(CardLocation.Deck, player.PlayerId), timing);
            // Player-level properties with the same timing are removed last.
            gameContext = gameContext.RemovePlayerProperties(
                gameContext.State.PlayerProperties.AllProperties(player.PlayerId).Where(p => p.Duration == timing));
            return gameContext;
        }
        #endregion

        #region ACTION CARDS

        /// <summary>
        /// returns true if any actions available.
        /// </summary>
        public bool HasActionCards()
        {
            // Only the initiative player's hand, play and discard are searched; deck cards are
            // never offered.
            CardLocation[] locations = { CardLocation.Hand, CardLocation.InPlay, CardLocation.Discard };
            int initiativePlayer = State.InitiativePlayer.PlayerId;
            GamePhase phase = State.Phase;
            // Any stops at the first card that has actions. The fast flag true is always passed
            // here.
            return locations.Any(
                l => State.GetCards(l, initiativePlayer).Any(c => phase.GetActionCard(c, State, true).HasActions));
        }

        /// <summary>
        /// Builds an ActionCard for each of the initiative player's cards in hand, play and
        /// discard, in that order, then keeps only those with actions.
        /// </summary>
        public IList<ActionCard> GetActionCards(bool eval = false, bool fast = true)
        {
            var cards = new List<ActionCard>();
            int initiativePlayer = State.InitiativePlayer.PlayerId;
            cards.AddRange(State.GetCards(CardLocation.Hand, initiativePlayer).Select(c => GetActionCard(c, eval, fast)));
            cards.AddRange(State.GetCards(CardLocation.InPlay, initiativePlayer).Select(c => GetActionCard(c, eval, fast)));
            cards.AddRange(State.GetCards(CardLocation.Discard, initiativePlayer).Select(c => GetActionCard(c, eval, fast)));

            // Filtered after every ActionCard is built, so with eval set, evaluations are computed
            // even for cards that end up filtered out.
            return cards.Where(c => c.HasActions).ToList();
        }

        private ActionCard GetActionCard(GameCard card, bool eval, bool fast)
        {
            // The current phase decides which actions the card offers.
            ActionCard actionCard = State.Phase.GetActionCard(card, State, fast);
            if (eval)
            {
                // One evaluation is requested for each action kind the card allows. MatchAction
                // adds an evaluation only when one is produced.
                if (actionCard.CanPlay) this.GetCardEval(card.Id, AiActionType.Play).MatchAction(e => { actionCard.Evals.Add(e); });
                if (actionCard.CanUsePowers) this.GetCardEval(card.Id, AiActionType.UsePower).MatchAction(e => { actionCard.Evals.Add(e); });
                if (actionCard.CanAttack) this.GetCardEval(card.Id, AiActionType.Attack).MatchAction(e => { actionCard.Evals.Add(e); });
                if (actionCard.CanBlock) this.GetCardEval(card.Id, AiActionType.Block).MatchAction(e => { actionCard.Evals.Add(e); });
            }
            // Card data is attached last, from this context's State.
            actionCard.Card = card.CardData(State);
            return actionCard;
        }
        #endregion

        #region ==================================================================================   GAME PLAY

        /// <summary>
        /// Adds to cards to each players hand.
        /// </summary>
        public GameContext DealDecks()
        {
            // Decks are loaded with the configured XML loader and the state's Random source.
            var deckRepository = new DeckRepository(State.Config.XmlLoader, State.Random);
            GameContext gameContext = this;
            // Both players' deck options are read before any deck is loaded, because loading
            // replaces the state.
            var deckOptions = new[] { gameContext.State.Players[0].DeckOptions, gameContext.State.Players[1].DeckOptions };
            for (var i = 0; i < 2; i++)
            {
                List<GameCard> deck;
                // LoadDeck returns the updated state and hands back the player's cards through
                // deck, which are added to the state on the next line.
                gameContext = gameContext.SetState(deckRepository.LoadDeck(gameContext.State.Players[i].PlayerId, gameContext.State, out deck, deckOptions[i]));
                gameContext = gameContext.SetState(gameContext.State.AddCards(deck));
            }

            return gameContext;
        }

        /// <summary>
        /// starts the game.
        /// </summary>
        public GameContext StartGame()
        {
            // Setup order: deal decks, init the UI, draw five cards each, queue a Mulligan for
            // each player, enter MainPhase, then start the first turn.
            GameContext gameState = DealDecks();
            // The player ids come from the context after dealing; dealing does not reorder
            // Players.
            gameState = gameState.InitUi().DrawCards(gameState.State.Players[0].PlayerId, 5).DrawCards(gameState.State.Players[1].PlayerId, 5);
            // A single event card is created to act as the source of both Mulligan effects. Its
            // owner is switched before each AddEffect so that each Mulligan comes from a card
            // owned by the player it targets.
            var card = new EventCard("Mulligan", 0, -1);
            card = (EventCard)card.SetOwner(gameState.State.Players[0].PlayerId);
            gameState = gameState.AddEffect(new Mulligan(), card, gameState.State.Players[0].PlayerId);
            card = (EventCard)card.SetOwner(gameState.State.Players[1].PlayerId);
            gameState = gameState.AddEffect(new Mulligan(), card, gameState.State.Players[1].PlayerId);
            // SetPhase and StartTurn run after the Mulligan effects are queued, so StartTurn's
            // ResolveEffectsQueue call reaches them.
            return gameState.SetPhase(new MainPhase()).StartTurn();
        }


        /// <summary>
        /// Replaces a card by removing the old version and adding the new one, optionally at the
        /// bottom of its zone.
        /// </summary>
        public GameContext SetCard(GameCard card, bool bottom = false)
        {
            return WithState(s => s.RemoveCard(card).AddCard(card, bottom));
        }

        public GameContext SetPhase(GamePhase phase, int initiativePlayer = -1)
        {
            // The old phase name is captured before the switch so that the PhaseChangeAction can
            // report both the old and the new phase.
            GamePhaseEnum oldPhase = State.Phase.Name;
            GameContext gameState = SetState(State.SetPhase(phase));
            gameState = gameState.SetState(gameState.State.SetActionTaken(false));
            // -1 keeps the current initiative player; any other value is taken as the new
            // initiative player's id.
            gameState = gameState.SetState(gameState.State.SetInitiativePlayer(initiativePlayer == -1
                    ? gameState.State.InitiativePlayer.PlayerId
                    : initiativePlayer));
            // The copy constructor used for PhaseInfo reads gameState.Actions, which prunes
            // redundant SetCardsActions from gameState's log before the action is added.
            return gameState.AddAction(new PhaseChangeAction(new PhaseInfo(new GameContext(gameState), true), oldPhase, gameState.State)).ResolveContinuousEffects();
        }

        /// <summary>
        /// Plays a given card from the hand.
        /// performs card action as well if card is champion
        /// causes player to gain health and adds them to their field if its a champion.
        /// </summary>
        public GameContext PlayCard(int cardId, List<EffectInput> inputs = null, bool allowEffectsWithNoTargets = false)
        {
            // The card must be in hand and controlled by the initiative player. Otherwise an
            // InvalidOperationException is thrown.
            GameCard card =
                State.AllCards.FirstOrDefault(c => c.Id == cardId && c.Location == CardLocation.Hand && c.ControllerId(State) == State.InitiativePlayer.PlayerId);
            if (card == null) throw new InvalidOperationException("No such card in hand. Id = " + cardId);

            // A card the current phase does not allow raises CheaterException before anything
            // changes.
            if (!State.Phase.CanPlay(card, State)) throw new CheaterException();

            GameContext gameContext = AddCardProperty(CardProperties.Get(card.Id, "PlayedThisTurn"));

            //this can alter the state so execute after all things that need to use it has. (initiative player does not change after this call)
            gameContext = gameContext.SetState(gameContext.State.SetActionTaken(true));
            if (card.GoldCost > 0)
            {
                // Gold is paid by whoever controls the card in the state at that moment. The
                // player's data is then sent to the view.
                gameContext = gameContext.WithState(s => s.WithPlayer(s.GetPlayer(card.ControllerId(s)).PayGold(card, s)));
                gameContext = gameContext.AddAction(new SetPlayerAction(gameContext.State.GetPlayerData(card.ControllerId(gameContext.State))));
                // Each ally trigger time of the played card is sent to the initiative player's
                // other cards in play or in discard, and the played card itself is excluded.
                foreach (var triggerTime in card.GetAllyTriggers(gameContext.State))
                    gameContext = gameContext.DoTriggers(gameContext.State.AllCards.Where(c =>
                        (c.Location == CardLocation.InPlay || c.Location == CardLocation.Discard) && c.Id != card.Id &&
                        c.ControllerId(gameContext.State) == gameContext.State.InitiativePlayer.PlayerId).ToList(),
                        triggerTime);
            }

            //move card from hand and add and execute all effects.
            if (card is EventCard)
            {
                var eCard = card as EventCard;
                if (eCard.MainEffect != null)
                {
                    // The player the main effect runs for is chosen from the effect's
                    // ExecutingPlayer setting, with the initiative player as the reference.
                    GamePlayer target = GameState_TargetSelectorPlayer.GetPlayer(gameContext.State, eCard.MainEffect.ExecutingPlayer, eCard,
                        gameContext.State.InitiativePlayer.PlayerId);
                    // The event goes to SpellCast while its effect is pending.
                    gameContext = gameContext.MoveCard(card, CardLocation.SpellCast, MoveCardReason.Cast);
                    gameContext = gameContext.AddEffect(eCard.MainEffect, eCard, target.PlayerId);
                    // A second, low-priority effect targets only the card itself and moves it to
                    // its controller's discard, so the event leaves SpellCast after the main
                    // effect.
                    var selectorEffect = new SelectorEffect
                    {
                        FinalEffect = new MoveCardEffect
                        {
                            Loc = CardLocation.Discard,
                            Player = TargetSelectorPlayerEnum.Controller,
                            Reason = MoveCardReason.Discard
                        },
                        TargetSelector = new TargetSelector { OnlySelf = true }
                    };
                    gameContext = gameContext.AddEffect(selectorEffect, card, target.PlayerId, EffectQueueEnum.Low);
                }
            }
            else if (card is Champion)
            {
                // The champion is given to the initiative player and enters play Prepared.
                card = card.SetController(gameContext.State.InitiativePlayer.PlayerId);
                card = ((Champion)card).SetPosition(CardPosition.Prepared);
                gameContext = gameContext.MoveCard(card, CardLocation.InPlay, MoveCardReason.Play);
            }

            // The CardsPlayed increment goes to the card's controller as read in the state at that
            // point.
            gameContext = gameContext.WithState(s => s.WithPlayer(s.GetPlayer(card.ControllerId(s)).SetCardPlayed(s.GetPlayer(card.ControllerId(s)).CardsPlayed + 1)));
            // Continuous effects are recalculated before the queue resolves, so queued effects see
            // the played card's continuous effects.
            return gameContext.ResolveContinuousEffects().ResolveEffectsQueue(allowEffectsWithNoTargets, inputs);
        }

        public GameContext ResolveEffect(int contextId, List<EffectInput> inputs)
        {
            // The context is removed from the queue before it is executed, so ResolveEffectsQueue
            // does not run it again.
            EffectContext effectContext = State.GetEffectContext(contextId);

            GameContext context = RemoveEffect(effectContext.Id);
            return effectContext.Execute(context).ResolveContinuousEffects().ResolveEffectsQueue(inputs: inputs);
        }

        public GameContext ResolveAssignDamageEffect(int contextId, List<DamageAssignment> assignments,
            List<EffectInput> inputs = null)
        {
            inputs = inputs ?? new List<EffectInput>();

            // Assignments are set on the stored context object itself before it runs.
            var damageContext = State.GetEffectContext(contextId) as AssignDamageEffectContext;
            damageContext.Assignments = assignments;
            GameContext context = RemoveEffect(damageContext.Id);
            context = damageContext.Execute(context).ResolveEffectsQueue(inputs: inputs);
            // Unless the damage came from an event effect, the result ends with a Pass to move the
            // phase on. No continuous-effect pass is done here.
            return !damageContext.EventEffect ? context.Pass() : context;
        }

        public GameContext ResolveTargetedEffect(int contextId, List<EffectTarget> targets, List<EffectInput> inputs = null)
        {
            inputs = inputs ?? new List<EffectInput>();
            // The chosen targets are set on the stored context object before it runs from a
            // context where it is already dequeued.
            var effectContext = State.GetEffectContext(contextId) as TargetedEffectContext;
            effectContext.Targets = targets;
            GameContext context = effectContext.Execute(RemoveEffect(effectContext.Id));
            context = context.ResolveContinuousEffects().ResolveEffectsQueue(inputs: inputs);
            return context;
        }

        public GameContext ResolveChoiceEffect(int contextId, int choiceIdx, bool allowEmptyTargets = false, List<EffectInput> inputs = null)
        {
            var effectContext = State.GetEffectContext(contextId) as ChoiceEffectContext;
            inputs = inputs ?? new List<EffectInput>();
            // choiceIdx selects the option. Continuous effects are not recalculated before the
            // queue resolves.
            GameContext execute = effectContext.Execute(RemoveEffect(effectContext.Id), choiceIdx);
            GameContext context = execute.ResolveEffectsQueue(allowEmptyTargets, inputs);
            return context;
        }

        /// <summary>
        /// player uses a power at the cost of their actions
        /// </summary>
        public GameContext PlayPower(int powerId, EffectInput effectInput = null, bool allowEffectsWithNoTargets = false)
        {
            // Pays for the power and queues its effect, then resolves the queue. A single input,
            // when given, is passed as a one-item list.
            GameContext writableGameContext = this;
            writableGameContext = writableGameContext.EnqueuePowerEffect(powerId);
            return effectInput != null
                ? writableGameContext.ResolveEffectsQueue(allowEffectsWithNoTargets, new List<EffectInput> { effectInput })
                : writableGameContext.ResolveEffectsQueue(allowEffectsWithNoTargets);
        }

        /// <summary>
        /// adds the effect context to the effects of the state
        /// </summary>
        public GameContext AddEffect(EffectContext effectContext)
        {
            // Appends to the state's effect list; no check is made for duplicate ids.
            return WithState(s => s.WithEffects(e => e.Add(effectContext)));
        }

        public GameContext RemoveEffect(EffectContext effectContext)
        {
            // Removes every queued effect with the same id, so duplicates go together.
            return WithState(s => s.WithEffects(e => e.RemoveAll(eff => eff.Id == effectContext.Id)));
        }

        public GameContext RemoveEffect(int effectContextId)
        {
            return WithState(s => s.WithEffects(e => e.RemoveAll(eff => eff.Id == effectContextId)));
        }

        /// <summary>
        /// Applies properties to the players passed
        /// </summary>
        public GameContext AddPlayerProperty(CardProperty property)
        {
            return WithState(s => s.WithPlayerProperties(p => p.Add(property)));
        }

        private GameContext RemovePlayerProperty(CardProperty property)
        {
            return WithState(s => s.WithPlayerProperties(p => p.Remove(property)));
        }

        /// <summary>
        /// Removes properties that expire at the end of the given timing.
        /// </summary>
        public GameContext RemovePlayerProperties(BuffTiming timing)
        {
            // When nothing has that timing, the same instance is returned and no new state is
            // built.
            return State.PlayerProperties.AllProperties(timing).Any()
                ? WithState(s => s.WithPlayerProperties(p => p.RemoveAll(timing))) : this;
        }

        private GameContext RemovePlayerProperties(IEnumerable<CardProperty> properties)
        {
            // Removes each property in turn, threading the context through Accumulate.
            return Accumulate(properties, (ctx, property) => ctx.RemovePlayerProperty(property));
        }

        /// <summary>
        /// Applies properties to the cards passed
        /// </summary>
        public GameContext AddCardProperty(CardProperty property)
        {
            return WithState(s => s.WithCardProperties(p => p.Add(property)));
        }

        private GameContext RemoveCardProperty(CardProperty property)
        {
            return WithState(s => s.WithCardProperties(p => p.Remove(property)));
        }

        /// <summary>
        /// Removes properties that expire at the end of the given timing.
        /// </summary>
        public GameContext RemoveCardProperties(BuffTiming timing)
        {
            // Like the player version: unchanged when no card property has that timing.
            return State.CardProperties.AllProperties(timing).Any()
                ? WithState(s => s.WithCardProperties(p => p.RemoveAll(timing))) : this;
        }

        private GameContext RemoveCardProperties(IEnumerable<CardProperty> properties)
        {
            return Accumulate(properties, (ctx, property) => ctx.RemoveCardProperty(property));
        }

        /// <summary>
        /// Applies a buff (statmodification) to a card.
        /// </summary>
        public GameContext AddCardBuff(BuffBase buff)
        {
            return WithState(s => s.WithCardBuffs(p => p.Add(buff)));
        }

        private GameContext RemoveCardBuff(BuffBase buff)
        {
            return WithState(s => s.WithCardBuffs(p => p.Remove(buff)));
        }

        /// <summary>
        /// Removes buffs that expire at the end of the given timing.
        /// </summary>
        public GameContext RemoveCardBuffs(BuffTiming timing)
        {
            // Removes every buff with the timing, whatever its owner.
            return RemoveCardBuffs(timing, t => true);
        }

        private GameContext RemoveCardBuffs(BuffTiming timing, Func<BuffBase, bool> predicate)
        {
            // The early check only asks whether any buff has the timing. When some exist but none
            // pass the predicate, a new state is still built with nothing removed.
            return State.CardBuffs.AllBuffs(timing).Any()
                ? WithState(s => s.WithCardBuffs(p => p.RemoveAll(timing, predicate))) : this;
        }

        /// <summary>
        /// Removes the given buffs.
        /// </summary>
        public GameContext RemoveCardBuffs(IEnumerable<BuffBase> buffs)
        {
            return Accumulate(buffs, (ctx, buff) => ctx.RemoveCardBuff(buff));
        }
        #endregion

        #region PLAYING POWERS

        /// <summary>
        /// A left fold that threads the context through f. An empty sequence returns this context.
        /// </summary>
        private GameContext Accumulate<T>(IEnumerable<T> e, Func<GameContext, T, GameContext> f)
        {
            return e.Aggregate(this, f);
        }

        public GameContext EnqueuePowerEffect(int powerId)
        {
            // An unknown power id throws. The card lookup below uses First, which also throws when
            // the power's card is missing.
            Power power = State.AllPowers.FirstOrDefault(p => p.Id == powerId);

            if (power == null) throw new Exception("Can't find power by id");

            GameContext gameContext = this;

            // The action is marked taken before the costs are paid.
            gameContext = gameContext.SetState(gameContext.State.SetActionTaken(true));
            GameCard card = gameContext.State.AllCards.First(c => c.Id == power.Card);
            //pay costs
            gameContext = power.Activate(gameContext, card);
            return gameContext;
        }
        #endregion

        #region Game actions

        public GameContext Pass()
        {
            // Records the pass, then lets the current phase advance the game.
            GameContext gameContext = AddAction(new PassAction(State));
            gameContext = gameContext.State.Phase.Process(this);
            // Continuous effects of players and cards are flagged for recalculation whenever any
            // continuous effect is in the game, and are then recalculated.
            gameContext = gameContext.WithState(s => s.SetPlayerContinuousNeedUpdate(s.HasContinuousInGame).SetCardContinuousNeedUpdate(s.HasContinuousInGame));
            gameContext = gameContext.ResolveContinuousEffects();
            return gameContext;
        }

        public GameContext DeclareAttackers(IEnumerable<int> cardsIds, bool separate)
        {
            GameContext context = this;

            // In separate mode, the attackers are queued in the state and only the next one is
            // declared now, through a recursive call in normal mode.
            if (separate)
            {
                context = context.WithState(s => s.AddAttackers(cardsIds));
                int attacker = -1;
                // WithState runs the lambda at once, so attacker holds the id chosen by
                // NextAttacker before it is used below.
                context = context.WithState(s => s.NextAttacker(out attacker));
                // The current player's pass type becomes Combat.
                context = context.WithState(s => s.WithPlayer(context.State.CurrentPlayer.SetPassType(PassEnum.Combat)));
                return context.DeclareAttackers(new[] { attacker }, false);
            }

            // Cards come from this context's State, and every id must belong to a Champion for the
            // cast to succeed.
            List<Champion> cards =
            State.AllCards.Where(c => cardsIds.Contains(c.Id)).Cast<Champion>().ToList();
            foreach (Champion card in cards)
            {
                Champion attacker = card.SetPosition(CardPosition.Expended);
                // DoTriggers re-reads the card by id, so ThisCardAttacks fires before the Expended
                // position is written to the state.
                context = context.DoTriggers(attacker, TriggerTime.ThisCardAttacks);
                // Attacker lasts until the end of combat. AttackedThisTurn uses the default
                // arguments of CardProperties.Get.
                context = context.AddCardProperty(CardProperties.Get(card.Id, "Attacker", false, BuffTiming.TillEndOfCombat))
                    .AddCardProperty(CardProperties.Get(card.Id, "AttackedThisTurn"));
                context = context.SetState(context.State.SetCard(attacker)).AddAction(new SetCardsAction(attacker.CardData(context.State)));
            }

            // The attacking flag is set only when at least one attacker was declared.
            if (cards.Any())
                context = context.SetState(context.State.SetAttacking(true));

            // After queued effects resolve, the attack ends with a Pass.
            return context.ResolveContinuousEffects().ResolveEffectsQueue().Pass();
        }


        public GameContext DeclareBlockers(List<int> cardsIds)
        {
            // Blockers are taken from this context's State and cast to Champion.
            List<Champion> blockers =
                State.AllCards.Where(c => cardsIds.Contains(c.Id)).Cast<Champion>().ToList();
            GameContext context = this;
            foreach (Champion card in blockers)
            {
                Champion blocker = card.SetPosition(CardPosition.Flipped);
                context = context.AddCardProperty(CardProperties.Get(card.Id, "Blocker", false, BuffTiming.TillEndOfCombat));
                context = context.SetState(context.State.SetCard(blocker)).AddAction(new SetCardsAction(blocker.CardData(context.State)));
                // Unlike attackers, blockers are written as Flipped before ThisCardBlocks fires,
                // so their triggers see the new position.
                context = context.DoTriggers(blocker, TriggerTime.ThisCardBlocks);
            }

            // Every combatant controlled by the current player, which is the attacking side, is
            // collected here.
            List<GameCard> attackers = context.State.AllCards.Where(
                c =>
                c.ControllerId(context.State) == context.State.CurrentPlayer.PlayerId && c.IsCombatant(context.State)).ToList();

            // Each such attacker is marked Blocked until the end of combat, regardless of which
            // blocker was assigned to it.
            context = context.Accumulate(attackers,
                (ctx, c) => ctx.AddCardProperty(CardProperties.Get(c.Id, "Blocked", false, BuffTiming.TillEndOfCombat)));
            context = context.AddAction(new SetCardsAction(attackers.Select(c => c.CardData(context.State)).ToArray()));
            return context.ResolveContinuousEffects().ResolveEffectsQueue().Pass();
        }

        /// <summary>
        /// initiative player passes the assigned damage to the context.
        /// </summary>
        public GameContext AssignDamage(List<DamageAssignment> assignments)
        {
            // Only stores the assignments in the state; nothing is resolved here.
            return SetState(State.AddDamageAssignments(assignments));
        }
        #endregion

        #region EFFECT INPUTS

        public GameContext SetEffectInputs(IEnumerable<EffectInput> effectInputs)
        {
            // A null sequence keeps the current queue; any other sequence replaces it.
            if (effectInputs == null) return this;
            return new GameContext(State, mMoves, effectInputs);
        }

        /// <summary>
        /// Pops the front input into input and returns the context without it. When the queue is
        /// empty, input is null and this context is returned.
        /// </summary>
        public GameContext GetEffectInput(out EffectInput input)
        {
            input = null;
            if (_inputs.Any())
            {
                input = _inputs.First();
                // ImmutableList.Remove drops the first equal element, which is the front entry
                // just read.
                return new GameContext(State, mMoves, _inputs.Remove(input));
            }
            return this;
        }
        #endregion

        #region Action execution

        /// <summary>
        /// Adds an action to the list of moves done in this context.
        /// </summary>
        public GameContext AddAction(ViewAction action)
        {
            // Appends to the log, keeping the state and the inputs.
            return new GameContext(State, mMoves.Add(action), _inputs);
        }

        public GameContext RemoveAction(ViewAction action)
        {
            // Removes the first log entry that equals action.
            return new GameContext(State, mMoves.Remove(action), _inputs);
        }

        public GameContext ClearActions()
        {
            // Empties the log and keeps the state and the inputs.
            return new GameContext(State, mMoves.Clear(), _inputs);
        }
        #endregion


    }
}
