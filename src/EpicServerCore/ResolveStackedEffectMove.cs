/*
 * Resolves several queued effects in one move, in the order given by effectContextIds. For each id
 * it runs the base step and skips ids with no context, as well as choice and assign-damage
 * contexts. It resolves a targeted context with the targets that context already holds, and any
 * other kind with no inputs. Each resolution receives the context returned by the one before, and
 * the description covers only the first id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Reflection;
using System.Linq;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class ResolveStackedEffectMove : GameMove
	{
		public ResolveStackedEffectMove()
    	{
    	}

    	public ResolveStackedEffectMove(int[] effectContextIds)
    	{
      		this.effectContextIds = effectContextIds;
    	}

		[JsonProperty(PropertyName = "effectContextIds")]
	  	protected int[] effectContextIds;

		public override GameContext Execute(GameContext context)
		{
            foreach (int a in effectContextIds)
            {
                // The base step runs once per id, so Init is called and the turn numbers are
                // re-recorded before each one; the saved numbers are those seen just before the
                // last id. An empty array never runs the base step.
                context = base.Execute(context);

                EffectContext ec = context.State.GetEffectContext(a);

                // Ids with no effect context in the current state are skipped.
                if (ec == null)
                {
                    continue;
                }

                if (ec is ChoiceEffectContext || ec is AssignDamageEffectContext)
                {
                    continue;
                }

                if (ec is TargetedEffectContext)
                {
                    // Uses the targets stored on the context itself, since this move carries no
                    // targets of its own.
                    context = context.ResolveTargetedEffect(a, (ec as TargetedEffectContext).Targets);
                }
                else
                {
                    context = context.ResolveEffect(a, new List<EffectInput>());
                }
            }
            return context;
        }

    	public override string GetDescription(GameState state)
    	{
            List<EffectInfo> tempList = state.EffectsQueue;
            // First throws on an empty array, so the description needs at least one id.
            int effectContextId = effectContextIds.First();
            // The Recycle branch works as in ResolveEffectMove, but for the first id only.
            if (state.EffectsQueue.First(e => e.Id == effectContextId).Description.Contains("Recycle"))
            {
                string cardsRecycled = string.Empty;
                EffectInfo effect = tempList.First(e => e.Id == effectContextId);
                TargetedEffectInfo targetEffect = (TargetedEffectInfo)effect;
                List<EffectTarget> temp = targetEffect.Targets.ToList();
                System.Collections.Immutable.ImmutableList<GameCard> cardList = System.Collections.Immutable.ImmutableList<GameCard>.Empty;
                foreach (EffectTarget target in temp)
                {
                    cardList = cardList.Add((state.GetCard<GameCard>(target.Id)));
                }
                foreach (GameCard card in cardList)
                {
                    if (card.ToString() != cardList.Last().ToString())
                    {
                        cardsRecycled = cardsRecycled + card.Name + ", ";
                    }
                    else
                    {
                        cardsRecycled = cardsRecycled + card.Name;
                    }
                }
                if (cardsRecycled != string.Empty)
                {
                    return base.GetDescription(state) + "recycled: " + cardsRecycled;
                }
                else
                {
                    return base.GetDescription(state) + " Recycled no cards.";
                }
            }
            // E.g. three ids whose first effect reads "Draw a card" give "resolved stacked effect:
            // Draw a cardX3" after the player's name.
            return base.GetDescription(state) + "resolved stacked effect: " + state.EffectsQueue.First(e => e.Id == effectContextId).Description + "X" + effectContextIds.Length;
    	}

    	public override void SaveToHash(IDictionary<object, object> hash)
    	{
      		base.SaveToHash(hash);

      		hash["effectContextIds"] = effectContextIds;
    	}

    	public override void LoadFromHash(IDictionary<object, object> hash)
    	{
      		base.LoadFromHash(hash);

      		// The key is required, and its value must be a JToken array of ints.
      		effectContextIds = (hash["effectContextIds"] as Newtonsoft.Json.Linq.JToken).ToObject<int[]>();
    	}
  	}
}
