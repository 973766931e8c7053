/*
 * Flattens an EffectTarget into the id, owner, controller and target type that scripts read. A
 * player target is its own owner and controller. A card target takes OwnerId from the card and
 * ControllerId from ControllerId(state). Any other TargetType throws ArgumentOutOfRangeException.
 */
using MoonSharp.Interpreter;
using System;
using System.Reflection;


namespace EpicServerCore
{
    #region CARD and EFFECT TARGET SCRIPT INTERFACES

    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    public class ScriptEffectTarget
    {
        public int Id;
        public int OwnerId;
        public int ControllerId;

        public TargetType Type;

        public ScriptEffectTarget(EffectTarget t, GameState state)
        {
            this.Id = t.Id;
            switch (t.TargetType)
            {
                case TargetType.Player:
                    this.OwnerId = t.Id;
                    this.ControllerId = t.Id;
                    break;
                case TargetType.Card:
                    var tCard = state.GetCard<GameCard>(t.Id);
                    this.OwnerId = tCard.OwnerId;
                    this.ControllerId = tCard.ControllerId(state);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            this.Type = t.TargetType;
        }
    }


    #endregion

}
