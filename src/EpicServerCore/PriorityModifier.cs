/*
 * Holds one scoring rule for the AI: a Value that counts when the rule is met. The rule is checked
 * either by a list of conditions on a target card or by a Lua script run through MoonSharp.
 * CardEval sums the Value of every met modifier. On the script path this object is handed to the
 * script as modifier, and the result is read back from Value afterwards, so the script decides
 * both whether the rule is met and how much it weighs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using Qualenia.Xml;

namespace EpicServerCore
{
    [Serializable]
    public class PriorityModifier
    {
        public PriorityModifier()
        {
            Conditions = new List<Condition>();
        }

        /// <summary>
        /// Copy constructor. Each condition is cloned, so the copy's list and conditions are
        /// separate from the source's. The script text, value and last result are copied as they
        /// are.
        /// </summary>
        public PriorityModifier(PriorityModifier src)
        {
            Value = src.Value;
            Conditions = src.Conditions.Select(c =>
            {
                return c.Clone();
            }).ToList();
            Script = src.Script;
            Text = src.Text;
            Met = src.Met;
        }

        [FromXml(PropertyName = "Value")]
        [JsonProperty(PropertyName = "Value")]
        public int Value { get; set; }

        [JsonProperty(PropertyName = "Conditions")]
        public List<Condition> Conditions { get; set; }

        [FromXml(PropertyName = "Script")]
        [JsonProperty(PropertyName = "Script")]
        public string Script { get; set; }

        [FromXml(PropertyName = "Text")]
        [JsonProperty(PropertyName = "Text")]
        public string Text { get; set; }

        /// <summary>
        /// Holds the result of the last IsMet call.
        /// </summary>
        [JsonProperty(PropertyName = "Met")]
        public bool Met { get; set; }

        /// <summary>
        /// Without a script, player targets never match. Card targets match when every condition
        /// holds, which TrueForAll also reports for an empty list.
        /// </summary>
        public bool IsMet(EffectTarget target, GameState state)
        {
            if (String.IsNullOrEmpty(Script))
            {
                if (target.TargetType == TargetType.Player)
                {
                    return false;
                }

                GameCard targetCard = state.GetCard<GameCard>(target.Id);
                Met = Conditions.TrueForAll(c => c.IsMet(targetCard, state));
                return Met;
            }
            else
            {
                // First throws InvalidOperationException when no player is an AI.
                GamePlayer ai = state.Players.First(p => p.IsAi);

                Script script = new Script();
                // These types are registered on every call, before the script runs, so the script
                // can use them.
                UserData.RegisterType<ScriptGamePlayer>();
                UserData.RegisterType<ScriptCardLocation>();
                UserData.RegisterType<GamePhaseEnum>();
                UserData.RegisterType<ActionCard>();
                UserData.RegisterType<CardData>();
                UserData.RegisterType<ScriptCard>();
                UserData.RegisterType<PriorityModifier>();
                UserData.RegisterType<EffectQueueEnum>();
                UserData.RegisterType<TargetType>();
                UserData.RegisterType<ScriptEffectTarget>();
                UserData.RegisterType<ScriptEffectTarget[]>();
                UserData.RegisterType<GameContextProxy>();
                UserData.RegisterType<ScriptGame>();

                //Global Immutables
                script.Globals["GamePhaseEnum"] = UserData.CreateStatic<GamePhaseEnum>();
                script.Globals["ai"] = new ScriptGamePlayer(new GameContext(state), ai.PlayerId);
                // The human is taken as the other of player ids 0 and 1. Example: an AI id of 0
                // gives human id 1, and any other AI id gives 0.
                script.Globals["human"] = new ScriptGamePlayer(new GameContext(state), ai.PlayerId == 0 ? 1 : 0);
                script.Globals["modifier"] = this;

                // Both wrappers are built from target.Id, but only the one matching TargetType is
                // exposed to the script, as player or as card.
                ScriptCard targetCard = new ScriptCard(new GameContext(state), target.Id);
                ScriptGamePlayer targetPlayer = new ScriptGamePlayer(new GameContext(state), target.Id);

                if (target.TargetType == TargetType.Player)
                {
                    script.Globals["player"] = targetPlayer;
                }
                else
                {
                    script.Globals["card"] = targetCard;
                }

                // Lua print output goes to the game log in upper case.
                script.Options.DebugPrint = s =>
                {
                    com.belvaro.QualeniaLogger.Log(s.ToUpper());
                };

                // Each kind of error is logged together with the script text and then rethrown
                // unchanged, so the caller still gets the original exception.
                try
                {
                    script.DoString(Script);
                }
                catch (ScriptRuntimeException ex)
                {
                    Console.WriteLine(Script);
                    Console.WriteLine(ex.DecoratedMessage);
                    com.belvaro.QualeniaLogger.LogWarning("Script error {0}:{1}", Script, ex.DecoratedMessage);
                    com.belvaro.QualeniaLogger.Log("Script error in {0}:{1}", targetCard.Name, targetPlayer);
                    throw;
                }
                catch (InterpreterException ex)
                {
                    Console.WriteLine(Script);
                    Console.WriteLine(ex.DecoratedMessage);
                    com.belvaro.QualeniaLogger.LogWarning("Script error {0}:{1}", Script, ex.DecoratedMessage);
                    com.belvaro.QualeniaLogger.Log("Script error in {0}:{1}", targetCard.Name, targetPlayer);
                    throw;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(Script);
                    com.belvaro.QualeniaLogger.Log("Script error in {0}:{1}", targetCard.Name, targetPlayer);
                    com.belvaro.QualeniaLogger.LogException(ex);
                    throw;
                }

                // Met depends only on Value after the script has run: a script that sets
                // modifier.Value to 0 makes the rule unmet, and a non-zero Value makes it met. The
                // value is written to this object, so it stays there for later calls and is what
                // CardEval sums.
                Met = Value != 0;
                return Met;
            }
        }
    }
}
