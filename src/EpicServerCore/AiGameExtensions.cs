/*
 * Turns the current game state into the kind of input the AI must answer (game over, a trigger to
 * resolve, or a card action), and builds helpers for that AI on top of it. GetInput is the single
 * classifier: the typed accessors, PassPhase and GetFirstActionCard all go through it.
 * PassTillPhase repeatedly calls PassPhase, which either passes the first queued effect or makes a
 * normal pass, until the wanted phase and initiative player are reached. GetCardEval picks a
 * card's highest-valued evaluation for a given action type.
 */
using System;
using System.Linq;
using com.belvaro;
using qualenia.Functional;

namespace EpicServerCore
{
	public static class AiGameExtensions
	{
		public static GameContextInput GetInput(this GameContext game)
		{
			if (game.State.GameEnded)
			{
				return new GameContextInput
				{
					InputType = GameContextInputType.GameEnded,
					Phase = game.State.Phase,
				};
			}

			// While triggers resolve, the player asked to act is the resolving player, not the
			// initiative player.
			if (game.State.ResolvingTriggers)
			{
				return new GameContextEffectInput
				{
					InputType = GameContextInputType.ResolveTrigger,
					Phase = game.State.Phase,
					EffectQueue = game.State.EffectsQueue,
					ActivePlayer = game.State.GetPlayer(game.State.ResolvingPlayerId),
				};
			}

			return new GameContextCardInput
			{
				InputType = GameContextInputType.CardInput,
				Phase = game.State.Phase,
				Actions = game.GetActionCards(true, false),
				ActivePlayer = game.State.InitiativePlayer
			};
		}

		public static Option<CardEval> GetCardEval(this GameContext game, int cardId, AiActionType actionType)
		{
			var card = game.State.GetCard<GameCard>(cardId);
			// Only evaluations of the requested action type compete; with none, the result is None
			// rather than an error.
			var evals = card.Evals.Where(e => e.Type == actionType).ToList();
			try
			{
				// Each evaluation is scored with the card itself as target, and the highest score
				// wins.
				return evals.Count > 0
					? new Option<CardEval>(evals.MaxBy(e => e.Value(new EffectTarget(card.Id, TargetType.Card), game.State)))
					: Option<CardEval>.None;
			}
			catch (Exception)
			{
				QualeniaLogger.LogError($"Error getting eval for card {card.Name}, action {actionType}");
				// The error is logged with the card name and action, then rethrown unchanged.
				throw;
			}
		}

		public static Exceptional<GameContextCardInput> GetCardInput(this GameContext game)
		{
			var input = game.GetInput();
			// Fails with an InvalidOperationException naming the actual input type instead of
			// throwing.
			return input is GameContextCardInput cardInput
				? new Exceptional<GameContextCardInput>(cardInput)
				: Exceptional<GameContextCardInput>.Raise(
					new InvalidOperationException($"Expected card input, got {input.InputType}"));
		}

		public static Exceptional<GameContextEffectInput> GetEffectInput(this GameContext game)
		{
			var input = game.GetInput();
			return input is GameContextEffectInput effectInput
				? new Exceptional<GameContextEffectInput>(effectInput)
				: Exceptional<GameContextEffectInput>.Raise(
					new InvalidOperationException($"Expected effect input, got {input.InputType}"));
		}


		public static GameContext PassEffect(this GameContext game, EffectInfo effect)
		{
			// Only a targeted effect with MinTargets of zero can be passed, by resolving it with
			// an empty target list; every other effect throws.
			if (effect is TargetedEffectInfo ti)
			{
				if (ti.MinTargets > 0)
				{
					throw new InvalidOperationException("Unable to pass effect " + ti.Description);
				}

				return new ResolveTargetedEffectMove(effect.Id, new System.Collections.Generic.List<EffectTarget>())
					.Execute(game);
			}

			throw new InvalidOperationException();
		}

		public static GameContext PassPhase(this GameContext game)
		{
			var input = game.GetInput();
			if (input.InputType == GameContextInputType.GameEnded)
			{
				throw new InvalidOperationException("Unable to pass as game has ended");
			}

			if (input is GameContextEffectInput effectInput)
			{
				// During trigger resolution, passing means skipping the first effect in the queue.
				return game.PassEffect(effectInput.EffectQueue.First());
			}

			return new PassMove(PassEnum.Normal).Execute(game);
		}

		public static GameContext PassTillPhase(this GameContext game, GamePlayer initiative, GamePhaseEnum phase)
		{
			if (game.State.GameEnded)
			{
				throw new InvalidOperationException("Unable to pass as game has ended");
			}

			// All three must hold: the phase matches, the initiative player has the same id, and
			// no trigger is resolving.
			if (game.State.Phase.Is(phase) && game.State.InitiativePlayer.PlayerId == initiative.PlayerId && !game.State.ResolvingTriggers)
			{
				return game;
			}

			// One pass per recursive call, so the call depth grows with the number of passes
			// needed.
			return game.PassPhase().PassTillPhase(initiative, phase);
		}

		/// <summary>
		/// Fails if the game is not waiting for a card action; otherwise returns the first action
		/// matching the predicate.
		/// </summary>
		public static Exceptional<ActionCard> GetFirstActionCard(this GameContext game,
			Func<ActionCard, bool> predicate) =>
			game.GetCardInput().SelectMany(i => AiScriptUtil.SelectFirst(i.Actions, predicate));
	}
}
