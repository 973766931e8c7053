/*
 * Targeted effect whose body is a Lua script run with MoonSharp. Execute builds a fresh
 * interpreter, exposes several game enums, a context proxy, the source card and the chosen targets
 * as globals, runs the script, and returns a context rebuilt from the proxy. It replaces the base
 * Execute entirely, so the selector check, the card and player application and NextEffect are not
 * performed.
 */
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using com.belvaro;

namespace EpicServerCore
{
    /// <summary>
    /// Targeted effect whose behaviour is defined by a Lua script.
    /// </summary>
    [Serializable]
    public class TargetedLuaEffect : TargetedEffect
    {
        public TargetedLuaEffect()
        {
            Evals = new List<CardEval>();
        }
        public TargetedLuaEffect(TargetedLuaEffect src) : base(src)
        {
            LuaScript = src.LuaScript;
        }

        public string LuaScript { get; set; }

        public override GameContext Execute(GameContext gameContext, EffectContext ctx)
        {
            var effectCtx = ctx as TargetedEffectContext;

            var script = new Script();
            var eventPump = new ScriptGame(gameContext);
            // Registration through MoonSharp's UserData is global to the process, not tied to this
            // Script instance.
            UserData.RegisterType<GameContextProxy>();
            UserData.RegisterType<GamePhaseEnum>();
            UserData.RegisterType<CardLocation>();
            UserData.RegisterType<MoveCardReason>();
            UserData.RegisterType<EffectQueueEnum>();
            UserData.RegisterType<BuffTiming>();
            UserData.RegisterType<ScriptCard>();

            var proxy = new GameContextProxy(gameContext, ctx.Source);
            script.Globals["TargetType"] = UserData.CreateStatic<TargetType>();
            script.Globals["GamePhaseEnum"] = UserData.CreateStatic<GamePhaseEnum>();
            script.Globals["CardLocation"] = UserData.CreateStatic<CardLocation>();
            script.Globals["MoveCardReason"] = UserData.CreateStatic<MoveCardReason>();
            script.Globals["EffectQueueEnum"] = UserData.CreateStatic<EffectQueueEnum>();
            script.Globals["BuffTiming"] = UserData.CreateStatic<BuffTiming>();
            // The script changes the game through this proxy, and the proxy's gameContext is read
            // back after the script finishes.
            script.Globals["context"] = proxy;
            script.Globals["source"] = new ScriptCard(gameContext, ctx.Source.Id);
            script.Globals["targets"] = effectCtx.Targets.Select(c => new ScriptEffectTarget(c, gameContext.State)).ToArray();
            // Lua print output is upper-cased and sent to the logger.
            script.Options.DebugPrint = s => { QualeniaLogger.Log(s.ToUpper()); };
            try
            {
                script.DoString(LuaScript);
            }
            catch (InterpreterException e)
            {
                // Both failure paths log the script text with the error and rethrow, so no partial
                // context is returned. Interpreter errors use MoonSharp's decorated message, which
                // includes the script position.
                QualeniaLogger.LogWarning("Script error {0}:{1}", LuaScript, e.DecoratedMessage);
                throw;
            }
            catch (Exception e)
            {
                QualeniaLogger.LogWarning("Script error {0}:{1}", LuaScript, e.Message);
                QualeniaLogger.LogException(e);
                throw;
            }
            gameContext = new GameContext(proxy.gameContext, proxy.gameContext.Actions);
            return gameContext;
        }

        public override Effect Clone()
        {
            return new TargetedLuaEffect(this);
        }
    }
}
