/*
 * Immutable value types describing a combat board for a search. ChampionDef holds a champion's
 * fixed stats and scoring values, ChampionState adds its position and damage, and BoardState
 * groups both sides with their health. ABSetup supplies the scoring function for a BoardState,
 * where larger values favour the attacking side, and ABMove pairs a score with the champions
 * chosen for it. Changes return new objects instead of altering existing ones, so one board can be
 * shared between branches.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Collections.Generic;
using EpicCardsShared;


namespace EpicServerCore.ABLogic2
{
    public class ChampionDef {

        /// <summary>
        /// Builds CardData by listing property names from the flags, e.g. airborne and unblockable
        /// give ["Airborne", "Unblockable"]; an expendedV of 0 makes the expended value equal to v.
        /// </summary>
        public ChampionDef(int off, int def, bool attacker, bool airborne = false, bool unbreakable = false, bool breakthrough = false, bool unblockable = false, bool deploying = false, CardPosition pos = CardPosition.Prepared, float v = 1.0f, float expendedV = 0.0f) {
            Offense = off;
            Defense = def;
            ChampionValue = v;
            Attacker = attacker;
            ExpendedChampionValue = expendedV == 0.0f ? ChampionValue : expendedV;
            var l = new System.Collections.Generic .List<string>();
            if (airborne)
                l.Add("Airborne");
            if (breakthrough)
                l.Add ("Breakthrough");
            if (unblockable)
                l.Add ("Unblockable");
            if (unbreakable)
                l.Add ("Unbreakable");
            if (deploying)
                l.Add ("Deploying");

            Data = new CardData {Offense = off, Defense = def, Position = pos, Properties = l.ToArray()};
        }



        /// <summary>
        /// Values are taken as given here; an expendedV of 0 stays 0, unlike in the other
        /// constructor.
        /// </summary>
        public ChampionDef(CardData card, bool attacker, float v, float expendedV) {
            Offense = card.Offense;
            Defense = card.Defense;
            ChampionValue = v;
            ExpendedChampionValue = expendedV;
            Data = card;
            Attacker = attacker;
        }


        public float ChampionValue { get; private set; }

        public float ExpendedChampionValue { get; private set; }

        public int Offense { get; private set; }

        public int Defense { get; private set; }

        /// <summary>
        /// The only publicly settable member, so the side of a definition can be changed after it
        /// is built.
        /// </summary>
        public bool Attacker { get; set; }

        public CardData Data { get; private set; }

        public bool Is(string property) {
            return Data.Is(property);
        }

        public override string ToString () {
            return string.Format ("({0},{1},V:{2},exV:{3})", Offense, Defense, ChampionValue, ExpendedChampionValue);
        }


    }


    public class ChampionState {

        public ChampionState(ChampionDef def, CardPosition pos, int dmg) {
            Def = def;
            Position = pos;
            Damage = dmg;
        }

        public ChampionDef Def { get; private set; }

        public CardPosition Position { get; private set; }

        public int Damage { get; private set; }

        /// <summary>
        /// Returns a copy and leaves this instance unchanged; the copy refers to the same
        /// definition object.
        /// </summary>
        public ChampionState SetPosition(CardPosition pos) {
            return new ChampionState (Def, pos, Damage);
        }

        public bool Is(string property) {
            return Def.Data.Is(property);
        }

        /// <summary>
        /// Damage adds up with no cap, e.g. adding 2 and then 3 gives 5.
        /// </summary>
        public ChampionState AddDamage(int dmg) {
            return new ChampionState (Def, Position, Damage + dmg);
        }

        public override string ToString () {
            return string.Format ("[{0} {1} {2}]", Def, Position, Damage);
        }


    }

    public class BoardState {

        public BoardState(int ah, int bh, ImmutableList<ChampionState> att, ImmutableList<ChampionState> blo) {
            AttackerHealth = ah;
            BlockerHealth = bh;
            AttackerChampions = att;
            BlockerChampions = blo;
        }

        public int AttackerHealth { get; private set; }

        public int BlockerHealth { get; private set; }

        public ImmutableList<ChampionState> AttackerChampions { get; private set;}

        public ImmutableList<ChampionState> BlockerChampions { get; private set;}

    }


    public class ABSetup {

        public bool LogDebug = false;

        public Func<BoardState, float> EvalFunc { get; private set; }


        public ABSetup() {
            EvalFunc = delegate(BoardState board) {
                // Returns a fixed 10,000,000 once the blocking side's health is 0 or below,
                // without looking at the champions.
                if (board.BlockerHealth <= 0) {
                    return 10000000f;
                }

                float evalA = evalside (board.AttackerChampions);
                float evalB =  evalside (board.BlockerChampions);

                // Each side's champion total is weighted by fx of that side's health, and the
                // health difference is added; e.g. attacker 20, blocker 10, champion totals 0.3
                // and 0.2 give 20 + 0.3*0.792 - 0.2*0.2875 - 10 ≈ 10.18.
                float v = board.AttackerHealth + evalA * fx(board.AttackerHealth) - evalB * fx(board.BlockerHealth) - board.BlockerHealth;
                return v;
            };
        }

        private float evalside(ImmutableList<ChampionState> l) {
            return l.Sum (c => evalchampion (c));
        }

        private float evalchampion(ChampionState c) {
            // Expended champions use their expended value, flipped ones take 1.0 off the base
            // value, and others use the base value; the result is divided by 10, so a value of 1.0
            // adds 0.1.
            var posv = c.Position == CardPosition.Expended
                      ? c.Def.ExpendedChampionValue
                      : c.Position == CardPosition.Flipped ? c.Def.ChampionValue - 1.0f : c.Def.ChampionValue;
            var v = posv / 10.0f;
            return v;
        }


        private static Func<float, float> fx = delegate(float x) {
            // Below 10 the weight is (x/10)^10/12, close to zero (x=5 gives about 0.00008); from
            // 10 up it is (x-15)/(x+6)+0.6, e.g. 0.2875 at x=10 and about 0.79 at x=20,
            // approaching 1.6 as x grows.
            return x < 10 ? (float)Math.Pow(x / 10.0f, 10) * 1.0f / 12.0f : (x - 15) / (x + 6) + 0.6f;
        };

    }


    public class ABMove {
        public ABMove(float v, ImmutableList<ChampionDef> moves) {
            EvalValue = v; 
            Moves = moves;
        }

        public float EvalValue { get; private set; }

        public ImmutableList<ChampionDef> Moves { get; private set; }

        public override string ToString () {
            var sm = string.Join (",", Moves.Select(m => m.ToString()).ToArray());
            return string.Format("Move: {0} {1}", EvalValue, sm);
        }

    }

}
