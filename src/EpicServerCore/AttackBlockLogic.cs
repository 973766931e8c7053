/*
 * Models a two-sided card board for planning attacks and blocks, and scores boards with a
 * heuristic. BoardState holds two BoardSide values, each a life total and a list of ABChampion
 * cards whose CardState flags track attacking, blocking, damage and breaking. The extension
 * methods never change their input in place: each builds a new state, side, champion or combat
 * record, so a search can branch from one board without undoing steps. Combat runs from a board
 * into a CombatState, takes damage there, and is written back with UpdateFromCombatState and
 * ResolveChampionDamage. It is recorded as Plans of Turns of Moves, which Attack and Block
 * produce, ranking boards with Evaluate unless another function is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EpicServerCore
{
    public static partial class AttackBlockLogic
    {
        /// <summary>
        /// Pairs the two sides of the board; "my" and "their" are fixed from the planner's point of
        /// view, while the myTurn flags elsewhere choose which side attacks and which blocks.
        /// </summary>
        public class BoardState
        {
            public BoardState(BoardSide mine, BoardSide theirs)
            {
                mySide = mine;
                theirSide = theirs;
            }
            /// <summary>
            /// Copies both sides into new BoardSide objects with their own champion lists, so
            /// replacing list entries in the copy, as UpdateFromCombatState does, leaves the source
            /// board untouched; the ABChampion objects themselves are shared.
            /// </summary>
            public BoardState(BoardState b)
            {
                mySide = new BoardSide(b.mySide);
                theirSide = new BoardSide(b.theirSide);
            }
            public BoardSide mySide { get; private set; }
            public BoardSide theirSide { get; private set; }
            public override string ToString()
            {
                return "Board State:\n" +
                       "  My Side:\n" + mySide.ToString() +
                       "  Their Side:\n" + theirSide.ToString();
            }
        }
        public class BoardSide
        {
            public BoardSide(int life)
            {
                lifeTotal = life;
                champions = new List<ABChampion>();
            }
            /// <summary>
            /// Copies the given list, so later changes to the caller's list do not reach this side.
            /// </summary>
            public BoardSide(int life, List<ABChampion> champs)
            {
                lifeTotal = life;
                champions = new List<ABChampion>(champs);
            }
            /// <summary>
            /// New list, same champion objects; ABChampion has only private setters, so updates
            /// replace list entries rather than changing a shared champion.
            /// </summary>
            public BoardSide(BoardSide b)
            {
                lifeTotal = b.lifeTotal;
                champions = new List<ABChampion>(b.champions);
            }
            public int lifeTotal { get; private set; }
            public List<ABChampion> champions { get; private set; }
            public override string ToString()
            {
                string output = "    Life Total: " + lifeTotal + "\n";
                output += "    Champions:\n";
                foreach (var c in champions)
                {
                    // This is badly optimized since it concats many small strings, but is only used for debugging.
                    // If speed is needed, change this to a StringBuilder.
                    output += "      " + c.ToString() + "\n";
                }
                return output;
            }
        }
        /// <summary>
        /// Per-card combat flags plus accumulated damage. Setters are private, so every change goes
        /// through the ABChampion extension methods, which build a new CardState from the old one
        /// with the changed fields filled in.
        /// </summary>
        public class CardState
        {
            public CardState(
                bool attacking = false,
                bool blocking = false,
                bool expended = false,
                bool flipped = false,
                bool broken = false,
                bool ignored = false,
                int damage = 0,
                bool spent = false)
            {
                this.attacking = attacking;
                this.blocking = blocking;
                this.expended = expended;
                this.flipped = flipped;
                this.broken = broken;
                this.ignored = ignored;
                this.damage = damage;
                this.spent = spent;
            }
            public CardState(CardState s)
            {
                attacking = s.attacking;
                blocking = s.blocking;
                expended = s.expended;
                flipped = s.flipped;
                broken = s.broken;
                ignored = s.ignored;
                damage = s.damage;
                spent = s.spent;
            }
            /// <summary>
            /// Once set, expended and flipped are carried over by every extension method here;
            /// attacking and blocking are cleared by ResolveDamage.
            /// </summary>
            public bool attacking { get; private set; }
            public bool blocking { get; private set; }
            public bool expended { get; private set; }
            public bool flipped { get; private set; }
            public bool broken { get; private set; }
            public bool ignored { get; private set; }
            public bool spent { get; private set; }
            public int damage { get; private set; }
            /// <summary>
            /// A flipped card may still attack; only already attacking, being expended (set by
            /// SetAsAttacking) or being broken rules it out.
            /// </summary>
            public bool canAttack
            {
                get
                {
                    return !(attacking || expended || broken);
                }
            }
            /// <summary>
            /// Unlike canAttack, flipping rules blocking out; SetAsBlocking sets flipped and
            /// ResolveDamage keeps it, so a champion that has blocked cannot block again along the
            /// same chain of states.
            /// </summary>
            public bool canBlock
            {
                get
                {
                    return !(blocking || expended || flipped || broken);
                }
            }
        }
        /// <summary>
        /// A champion as the planner sees it. The == and != operators compare id plus name, which
        /// every Find, Select and Where lookup in this class relies on; Equals and GetHashCode stay
        /// reference-based, so collection methods that use them, such as Contains or dictionary
        /// keys, match only the same instance.
        /// </summary>
        public class ABChampion
        {
            /// <summary>
            /// Unbreakable cards get defense 1000 so ordinary damage does not reach the break
            /// threshold. value uses the printed Defense, not the 1000: gold 3, defense 4, damage
            /// 1, offense 2 gives 3 + 4 - 1 + 2 = 8. Existing damage is carried into the state, but
            /// spent and broken start false even if that damage already meets defense.
            /// </summary>
            public ABChampion(CardData cardData)
            {
                id = cardData.Id;
                name = cardData.Name;
                offense = cardData.Offense;
                defense = cardData.Is("Unbreakable") ? 1000 : cardData.Defense;
                quantity = 1;
                isBreakthrough = cardData.Is("Breakthrough");
                isAirborne = cardData.Is("Airborne");
                value = cardData.GoldCost + cardData.Defense - cardData.Damage + cardData.Offense;
                int initialDamage = cardData.Damage;
                state = new CardState(damage: initialDamage);
            }

            /// <summary>
            /// Builds a champion with an all-false CardState and zero damage; qty scales its
            /// heuristic weight in Evaluate.
            /// </summary>
            public ABChampion(int id, string name, int off, int def, int qty = 1, bool brk = false, bool air = false, float val = 1)
            {
                this.id = id;
                this.name = name;
                offense = off;
                defense = def;
                quantity = qty;
                isBreakthrough = brk;
                isAirborne = air;
                value = val;
                state = new CardState();
            }
            public ABChampion(int id, string name, CardState state, int off, int def, int qty = 1, bool brk = false, bool air = false, float val = 1)
            {
                this.id = id;
                this.name = name;
                offense = off;
                defense = def;
                quantity = qty;
                isBreakthrough = brk;
                isAirborne = air;
                value = val;
                this.state = state;
            }
            /// <summary>
            /// Shares the source's CardState instance; CardState has only private setters, so
            /// neither copy can change it.
            /// </summary>
            public ABChampion(ABChampion c)
            {
                id = c.id;
                name = c.name;
                offense = c.offense;
                defense = c.defense;
                quantity = c.quantity;
                isBreakthrough = c.isBreakthrough;
                isAirborne = c.isAirborne;
                value = c.value;
                state = c.state;
            }
            /// <summary>
            /// Used by every state-changing extension: copies the stats and swaps in the new state,
            /// keeping id and name so == still matches the older version of the champion.
            /// </summary>
            public ABChampion(ABChampion c, CardState s)
            {
                id = c.id;
                name = c.name;
                offense = c.offense;
                defense = c.defense;
                quantity = c.quantity;
                isBreakthrough = c.isBreakthrough;
                isAirborne = c.isAirborne;
                value = c.value;
                state = s;
            }
            public int id { get; private set; }
            public string name { get; private set; }
            public int offense { get; private set; }
            public int defense { get; private set; }
            public int quantity { get; private set; }
            public bool isBreakthrough { get; private set; }
            public bool isAirborne { get; private set; }
            public float value { get; private set; }
            public CardState state { get; private set; }

            /// <summary>
            /// Two champions are equal when both are null or both have the same id and name,
            /// whatever their state, so a damaged copy still finds its undamaged original in a
            /// list. The casts to object keep the null checks from calling this operator again.
            /// </summary>
            public static bool operator ==(ABChampion c1, ABChampion c2)
            {
                if (ReferenceEquals(c1, c2))
                {
                    return true;
                }
                if (((object)c1 == null) || ((object)c2 == null))
                {
                    return false;
                }
                if (c1.id == c2.id &&
                    c1.name == c2.name)
                {
                    return true;
                }
                return false;
            }

            public static bool operator !=(ABChampion c1, ABChampion c2)
            {
                return !(c1 == c2);
            }

            /// <summary>
            /// Does not follow the == operator: two copies with equal id and name are unequal here,
            /// and their hash codes generally differ.
            /// </summary>
            public override bool Equals(object obj)
            {
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override string ToString()
            {
                // Spent champions are shown as broken too, since their damage has reached defense
                // even before ResolveDamage sets broken.
                string output = state.broken || state.spent ? "[Broken] " : string.Empty;
                // This is badly optimized since it multiple appends on the strings, but is only used for debugging.
                // If speed is needed, change this to a StringBuilder.
                output += name + " (" + offense + "/" + defense + ")";
                return output;
            }
        }
        /// <summary>
        /// One exchange of combat: the attacking and blocking champions and how much offense each
        /// group still has to hand out. The first constructor keeps the given lists rather than
        /// copying them, while the copy constructor makes new lists.
        /// </summary>
        public class CombatState
        {
            public List<ABChampion> attackers;
            public List<ABChampion> blockers;
            /// <summary>
            /// Attackers' offense not yet placed on blockers; AddDamageToChampion lowers it when a
            /// blocker takes damage.
            /// </summary>
            public int unassignedAttackDamage;
            /// <summary>
            /// Blockers' offense not yet placed on attackers; AddDamageToChampion lowers it when an
            /// attacker takes damage.
            /// </summary>
            public int unassignedBlockDamage;

            public CombatState(List<ABChampion> attackers, List<ABChampion> blockers, int totalAttackerDamage, int totalBlockerDamage)
            {
                this.attackers = attackers;
                this.blockers = blockers;
                unassignedAttackDamage = totalAttackerDamage;
                unassignedBlockDamage = totalBlockerDamage;
            }
            public CombatState(CombatState s)
            {
                attackers = new List<ABChampion>(s.attackers);
                blockers = new List<ABChampion>(s.blockers);
                unassignedAttackDamage = s.unassignedAttackDamage;
                unassignedBlockDamage = s.unassignedBlockDamage;
            }

            /// <summary>
            /// With myTurn true, the opponent's attacking champions face my blocking ones, so
            /// myTurn here marks the turn on which my side defends. Each pool starts as the summed
            /// offense of its group, e.g. attackers with offense 3 and 2 give
            /// unassignedAttackDamage 5.
            /// </summary>
            public static CombatState CreateFromBoardState(BoardState b, bool myTurn)
            {
                List<ABChampion> attackers = (myTurn ? b.theirSide : b.mySide).champions.Where(c => c.state.attacking).ToList();
                List<ABChampion> blockers = (myTurn ? b.mySide : b.theirSide).champions.Where(c => c.state.blocking).ToList();
                int totalAttackerDamage = attackers.Sum(c => c.offense);
                int totalBlockerDamage = blockers.Sum(c => c.offense);
                return new CombatState(attackers, blockers, totalAttackerDamage, totalBlockerDamage);
            }
        }
        /// <summary>
        /// A sequence of turns leading to resultState, scored by resultHeuristic; constructors
        /// without a heuristic leave it at 0 until SetResult is called.
        /// </summary>
        public class Plan
        {
            public Plan(BoardState result)
            {
                turns = new List<Turn>();
                resultState = result;
            }
            public Plan(BoardState result, List<Turn> turns)
            {
                this.turns = turns;
                resultState = result;
            }
            public Plan(BoardState result, List<Turn> turns, float heuristic)
            {
                this.turns = turns;
                resultState = result;
                resultHeuristic = heuristic;
            }

            /// <summary>
            /// Wraps a single list of moves as a one-turn plan.
            /// </summary>
            public Plan(BoardState result, List<Move> moves)
            {
                turns = new List<Turn>();
                turns.Add(new Turn(moves));
                resultState = result;
            }
            public List<Turn> turns { get; private set; }
            public float resultHeuristic { get; private set; }
            public BoardState resultState { get; private set; }
            public void SetResult(float result, BoardState resultState)
            {
                resultHeuristic = result;
                this.resultState = resultState;
            }
            public override string ToString()
            {
                string output = "Plan:\n";
                output += "  Calculated Result: " + resultHeuristic + "\n";
                output += "  Turns:\n";
                foreach (var turn in turns)
                {
                    // This is badly optimized since it concats many small strings, but is only used for debugging.
                    // If speed is needed, change this to a StringBuilder.
                    output += turn.ToString();
                }
                output += "\nFinal " + resultState.ToString();
                return output;
            }
        }
        public class Turn
        {
            public Turn()
            {
                moves = new List<Move>();
            }
            public Turn(List<Move> moves)
            {
                this.moves = moves;
            }
            public List<Move> moves { get; private set; }
            public override string ToString()
            {
                string output = "    Moves:\n";
                foreach (var move in moves)
                {
                    // This is badly optimized since it concats many small strings, but is only used for debugging.
                    // If speed is needed, change this to a StringBuilder.
                    output += move.ToString() + "\n";
                }
                return output;
            }
        }
        /// <summary>
        /// A damage value of -1 marks an attack declaration; any other value, including 0, is
        /// damage dealt to the champion, so isBlock is simply "not an attack".
        /// </summary>
        public class Move
        {
            public Move(bool myCard, ABChampion champion, int damage)
            {
                this.myCard = myCard;
                this.champion = champion;
                this.damage = damage;
            }
            public Move(bool myCard, ABChampion champion)
            {
                this.myCard = myCard;
                this.champion = champion;
                this.damage = -1;
            }
            public bool myCard { get; private set; }
            public bool theirCard { get { return !myCard; } }
            public ABChampion champion { get; private set; }
            public int damage { get; private set; }
            public bool isAttack { get { return damage == -1; } }
            public bool isBlock { get { return !isAttack; } }
            /// <summary>
            /// The break note compares the card's existing damage plus this move's damage with
            /// defense, e.g. defense 3, damage 1 and a move of 2 give 3 &lt;= 3, so "It breaks." is
            /// printed.
            /// </summary>
            public override string ToString()
            {
                return isAttack
                    // This is badly optimized since it multiple appends on the strings, but is only used for debugging.
                    // If speed is needed, change this to a StringBuilder.
                    ? (myCard ? "      Attack" : "      Opponent attacks")
                      + " with " + champion + "."
                    : (myCard ? "      " : "      Opponent's ")
                      + champion
                      + " receives " + damage + " damage."
                      + (champion.defense <= champion.state.damage + damage ? " It breaks." : string.Empty);
            }
        }

        #region Board State Extension Methods

        /// <summary>
        /// Returns a new board that reuses the other side object unchanged; nothing is copied.
        /// </summary>
        public static BoardState ChangeMySide(this BoardState b, BoardSide s)
        {
            return new BoardState(s, b.theirSide);
        }
        public static BoardState ChangeTheirSide(this BoardState b, BoardSide s)
        {
            return new BoardState(b.mySide, s);
        }
        /// <summary>
        /// Writes combat results back onto a copy of the board. Side roles match
        /// CreateFromBoardState: with myTurn true, my champions are the blockers. Each champion is
        /// replaced by the CombatState entry with the same id and name, if any; champions not in
        /// combat, or removed from it, keep their board version.
        /// </summary>
        public static BoardState UpdateFromCombatState(this BoardState b, CombatState s, bool myTurn)
        {
            BoardState output = new BoardState(b);
            List<ABChampion> blockers = myTurn ? output.mySide.champions : output.theirSide.champions;
            List<ABChampion> attackers = myTurn ? output.theirSide.champions : output.mySide.champions;
            // Assigning into these lists is allowed because output's lists are new copies made by
            // the BoardState copy constructor, not the caller's.
            for (int i = 0; i < blockers.Count; i++)
            {
                ABChampion update = s.blockers.Find(c => c == blockers[i]);
                blockers[i] = update != null ? update : blockers[i];
            }
            for (int i = 0; i < attackers.Count; i++)
            {
                ABChampion update = s.attackers.Find(c => c == attackers[i]);
                attackers[i] = update != null ? update : attackers[i];
            }
            return output;
        }
        /// <summary>
        /// Ends a combat for both sides: clears attacking, blocking and ignored, and marks broken
        /// each champion whose damage has reached its defense. Life totals are kept.
        /// </summary>
        public static BoardState ResolveChampionDamage(this BoardState b)
        {
            List<ABChampion> mine = b.mySide.champions.Select(ResolveDamage).ToList();
            List<ABChampion> theirs = b.theirSide.champions.Select(ResolveDamage).ToList();
            return new BoardState(new BoardSide(b.mySide.lifeTotal, mine),
                                  new BoardSide(b.theirSide.lifeTotal, theirs));
        }
        /// <summary>
        /// Applies each move's damage in order to the first matching champion, checking my side
        /// before theirs, so a champion with the same id and name on both sides is taken as mine.
        /// Moves whose champion is on neither side are skipped. Each step builds new side and board
        /// objects, so b itself is not changed.
        /// </summary>
        public static BoardState UpdateFromMoves(this BoardState b, List<Move> moves)
        {
            BoardState output = new BoardState(b);
            foreach (Move move in moves)
            {
                ABChampion update = output.mySide.champions.Find(c => c == move.champion);
                if (update != null)
                {
                    output = output.ChangeMySide(output.mySide.DamageChampion(update, move.damage));
                }
                else
                {
                    update = output.theirSide.champions.Find(c => c == move.champion);
                    if (update != null)
                    {
                        output = output.ChangeTheirSide(output.theirSide.DamageChampion(update, move.damage));
                    }
                }
            }
            return output;
        }
        /// <summary>
        /// Replaces each champion equal to champ by id and name; if none matches, the side is
        /// rebuilt unchanged.
        /// </summary>
        public static BoardSide UpdateChampion(this BoardSide b, ABChampion champ)
        {
            var updateCards = b.champions.Select(c => (c == champ) ? champ : c).ToList();
            return new BoardSide(b.lifeTotal, updateCards);
        }
        /// <summary>
        /// Subtracts with no floor, so totals can go negative; Evaluate treats anything at or below
        /// 0 as a lost side.
        /// </summary>
        public static BoardSide DecrementLifeTotal(this BoardSide b, int damage)
        {
            return new BoardSide(b.lifeTotal - damage, b.champions);
        }
        /// <summary>
        /// Adds damage through AddDamage to each champion matching by id and name, so spent is
        /// recomputed as well.
        /// </summary>
        public static BoardSide DamageChampion(this BoardSide b, ABChampion champion, int damage)
        {
            return new BoardSide(b.lifeTotal,
                b.champions
                 .Select(c => (c == champion) ? AddDamage(c, damage) : c)
                 .ToList());
        }
        /// <summary>
        /// Marks the champion as attacking and expended, which together make canAttack false;
        /// blocking is cleared, and other flags and damage are carried over.
        /// </summary>
        public static ABChampion SetAsAttacking(this ABChampion c)
        {
            CardState updateState = new CardState(attacking: true,
                                                  blocking: false,
                                                  expended: true,
                                                  flipped: c.state.flipped,
                                                  broken: c.state.broken,
                                                  ignored: c.state.ignored,
                                                  damage: c.state.damage,
                                                  spent: c.state.spent);
            return new ABChampion(c, updateState);
        }
        /// <summary>
        /// Marks the champion as blocking and flipped, which make canBlock false; expended is left
        /// as it was, so a blocker can still attack later.
        /// </summary>
        public static ABChampion SetAsBlocking(this ABChampion c)
        {
            CardState updateState = new CardState(attacking: false,
                                                  blocking: true,
                                                  expended: c.state.expended,
                                                  flipped: true,
                                                  broken: c.state.broken,
                                                  ignored: c.state.ignored,
                                                  damage: c.state.damage,
                                                  spent: c.state.spent);
            return new ABChampion(c, updateState);
        }
        /// <summary>
        /// Only ignored changes; IsUnableToAttack and IsUnableToBlock treat an ignored champion as
        /// unable to act until ResolveDamage clears the flag.
        /// </summary>
        public static ABChampion SetAsIgnored(this ABChampion c)
        {
            CardState updateState = new CardState(attacking: c.state.attacking,
                                                  blocking: c.state.blocking,
                                                  expended: c.state.expended,
                                                  flipped: c.state.flipped,
                                                  broken: c.state.broken,
                                                  ignored: true,
                                                  damage: c.state.damage,
                                                  spent: c.state.spent);
            return new ABChampion(c, updateState);
        }
        /// <summary>
        /// Adds to the running damage and recomputes spent from the new total: defense 3 with 1
        /// damage plus 2 gives 3 &gt;= 3, so spent becomes true. broken is left alone until
        /// ResolveDamage.
        /// </summary>
        public static ABChampion AddDamage(this ABChampion c, int damage)
        {
            CardState updateState = new CardState(attacking: c.state.attacking,
                                                  blocking: c.state.blocking,
                                                  expended: c.state.expended,
                                                  flipped: c.state.flipped,
                                                  broken: c.state.broken,
                                                  ignored: c.state.ignored,
                                                  damage: c.state.damage + damage,
                                                  spent: ((c.state.damage + damage) >= c.defense));
            return new ABChampion(c, updateState);
        }
        /// <summary>
        /// Turns accumulated damage into broken at the end of combat and clears the per-combat
        /// flags; damage, spent, expended and flipped persist.
        /// </summary>
        public static ABChampion ResolveDamage(this ABChampion c)
        {
            CardState updateState = new CardState(attacking: false,
                                                  blocking: false,
                                                  expended: c.state.expended,
                                                  flipped: c.state.flipped,
                                                  broken: (c.state.damage >= c.defense),
                                                  ignored: false,
                                                  damage: c.state.damage,
                                                  spent: c.state.spent);
            return new ABChampion(c, updateState);
        }
        #endregion

        #region Combat State Extension Methods

        /// <summary>
        /// Damage taken by an attacker comes out of the blockers' pool and damage taken by a
        /// blocker comes out of the attackers' pool, e.g. giving 2 to a blocker when
        /// unassignedAttackDamage is 5 leaves 3. Attackers are checked first, so a champion
        /// matching in both lists counts as an attacker. Pools are not clamped and can go below
        /// zero.
        /// </summary>
        public static CombatState AddDamageToChampion(this CombatState s, ABChampion champion, int damage)
        {
            ABChampion attacker = s.attackers.Find(c => c == champion);
            if (attacker != null)
            {
                return new CombatState(s.attackers.Select(c => (c == attacker) ? AddDamage(c, damage) : c).ToList(),
                                        s.blockers,
                                        s.unassignedAttackDamage,
                                        s.unassignedBlockDamage - damage);
            }

            ABChampion blocker = s.blockers.Find(c => c == champion);
            if (blocker != null)
            {
                return new CombatState(s.attackers,
                                        s.blockers.Select(c => (c == blocker) ? AddDamage(c, damage) : c).ToList(),
                                        s.unassignedAttackDamage - damage,
                                        s.unassignedBlockDamage);
            }

            // neither of these conditions are met? just return the same state.
            return s;
        }
        /// <summary>
        /// Drops each champion equal by id and name from both lists; the damage pools are not
        /// reduced.
        /// </summary>
        public static CombatState RemoveChampion(this CombatState s, ABChampion champion)
        {
            return new CombatState(s.attackers.Where(c => c != champion).ToList(),
                                    s.blockers.Where(c => c != champion).ToList(),
                                    s.unassignedAttackDamage,
                                    s.unassignedBlockDamage);
        }
        /// <summary>
        /// Filters out champions whose damage has reached their defense, so later assignments skip
        /// them; the pools stay as they were.
        /// </summary>
        public static CombatState RemoveSpentChampions(this CombatState s)
        {
            return new CombatState(s.attackers.Where(c => !c.state.spent).ToList(),
                                    s.blockers.Where(c => !c.state.spent).ToList(),
                                    s.unassignedAttackDamage,
                                    s.unassignedBlockDamage);
        }

        #endregion

        #region Plan Extension Methods

        /// <summary>
        /// Joins an earlier plan with the plan found after it: turns run current then recursive,
        /// and the end state and score come from recursive. A null current lets the first step of a
        /// search start the chain.
        /// </summary>
        public static Plan Concat(this Plan current, Plan recursive)
        {
            return new Plan(result: recursive.resultState,
                            turns: (current == null) ? recursive.turns : current.turns.Concat(recursive.turns).ToList(),
                            heuristic: recursive.resultHeuristic);
        }

        #endregion

        #region Heursitic Evaluation Functions

        /// <summary>
        /// Positive scores favor my side, since their side's value is subtracted.
        /// </summary>
        public static float Evaluate(BoardState board)
        {
            return Evaluate(board.mySide) - Evaluate(board.theirSide);
        }
        /// <summary>
        /// Life counts quadratically, clamped at zero: life 20 gives 20 * 20 * 0.05 = 20. On a side
        /// with life 0 or less the champion sum flips sign and 1000 more is subtracted, e.g. life 0
        /// with champions worth 5 gives 0 - 5 - 1000 = -1005.
        /// </summary>
        public static float Evaluate(BoardSide side)
        {
            float lifeTotalFactor = 0.05f;
            float total = Math.Max((float)side.lifeTotal, 0f) * Math.Max((float)side.lifeTotal, 0f) * lifeTotalFactor;
            total += side.champions.Sum(Evaluate) * ((side.lifeTotal > 0) ? 1 : -1);
            if (side.lifeTotal <= 0)
            {
                total -= 1000;
            }
            return total;
        }
        /// <summary>
        /// value times quantity, negated and doubled for a broken or spent card: value 8 and
        /// quantity 2 give 16 when intact and -32 when broken.
        /// </summary>
        public static float Evaluate(ABChampion c)
        {
            return c.value * Evaluate(c.state) * c.quantity;
        }
        public static float Evaluate(CardState s)
        {
            return (s.broken || s.spent) ? -2f : 1f;
        }

        #endregion

        #region Attack/Block Functions

        /// <summary>
        /// Runs the attack search to evaluationDepth, scoring boards with evaluationFunction.
        /// </summary>
        public static Plan Attack(BoardState startState, int evaluationDepth, Func<BoardState, float> evaluationFunction, bool myTurn = true)
        {
            Plan plan = AttackPrediction(startState, evaluationDepth, evaluationFunction, myTurn);
            return plan;
        }
        public static Plan Block(BoardState startState, int evaluationDepth, Func<BoardState, float> evaluationFunction, bool myTurn = true)
        {
            Plan plan = BlockPrediction(startState, evaluationDepth, evaluationFunction, myTurn);
            return plan;
        }
        /// <summary>
        /// The method group Evaluate binds to the BoardState overload, the only one matching
        /// Func&lt;BoardState, float&gt;.
        /// </summary>
        public static Plan Attack(BoardState startState, int evaluationDepth, bool myTurn = true)
        {
            return Attack(startState, evaluationDepth, Evaluate, myTurn);
        }
        public static Plan Block(BoardState startState, int evaluationDepth, bool myTurn = true)
        {
            return Block(startState, evaluationDepth, Evaluate, myTurn);
        }
        /// <summary>
        /// Returns the plan from AttackWithEveryPossibleChampion, started with an empty list of
        /// moves.
        /// </summary>
        public static Plan AttackPrediction(BoardState startState, int currentDepth, Func<BoardState, float> evaluationFunction, bool myTurn = true)
        {
            Plan output = new Plan(startState);
            output = AttackWithEveryPossibleChampion(startState, currentDepth, new List<Move>(), evaluationFunction, myTurn);
            return output;
        }
        /// <summary>
        /// Returns the plan from BlockWithEveryPossibleChampion for startState.
        /// </summary>
        public static Plan BlockPrediction(BoardState startState, int currentDepth, Func<BoardState, float> evaluationFunction, bool myTurn = true)
        {
            Plan output = new Plan(startState);
            output = BlockWithEveryPossibleChampion(startState, currentDepth, evaluationFunction, myTurn);
            return output;
        }

        /// <summary>
        /// Ignored champions count as unable even when their CardState would allow attacking.
        /// </summary>
        private static bool IsUnableToAttack(ABChampion champion)
        {
            return (champion.state.ignored || !champion.state.canAttack);
        }

        /// <summary>
        /// Ignored champions count as unable even when their CardState would allow blocking.
        /// </summary>
        private static bool IsUnableToBlock(ABChampion champion)
        {
            return (champion.state.ignored || !champion.state.canBlock);
        }

        #endregion
    }
}
