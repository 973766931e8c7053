/*
 * Resolves one queued effect by its context id. Execute runs the base step, looks up the effect
 * context, and resolves it with no inputs unless it is a targeted, choice or assign-damage
 * context; those are left for the subclasses that carry targets, a choice index or assignments.
 * GetDescription reads the effect queue: for an effect whose description contains "Recycle" it
 * lists the targeted cards' names, and otherwise it quotes the description.
 */
using com.belvaro;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Reflection;

namespace EpicServerCore
{
	[Obfuscation(ApplyToMembers = false, Exclude = true)]
	public class ResolveEffectMove : GameMove
	{
		public ResolveEffectMove()
    	{
    	}

    	public ResolveEffectMove(int effectContextId)
    	{
      		EffectContextId = effectContextId;
    	}

		[JsonProperty(PropertyName = "effectContextId")]
		public int EffectContextId { get; private set; }

		public override GameContext Execute(GameContext context)
		{
			context = base.Execute(context);
			EffectContext ec = context.State.GetEffectContext(EffectContextId);

			// Subclasses call this method first, so these three kinds must not be resolved here;
			// each subclass resolves them afterwards with its own data.
			if (ec is TargetedEffectContext || ec is ChoiceEffectContext || ec is AssignDamageEffectContext)
			{
				return context;
			}

			// Every other kind of context resolves with an empty input list.
			return context.ResolveEffect(EffectContextId, new List<EffectInput>());
		}

    	public override string GetDescription(GameState state)
    	{
            List<EffectInfo> tempList = state.EffectsQueue;
            QualeniaLogger.Log("Description for effect id {0}", EffectContextId);
            // First throws if the id is not in the queue; a Recycle description also requires the
            // entry to be a TargetedEffectInfo, or the cast below throws.
            if (state.EffectsQueue.First(e => e.Id == EffectContextId).Description.Contains("Recycle"))
            {
                string cardsRecycled = string.Empty;
                EffectInfo effect = tempList.First(e => e.Id == EffectContextId);
                TargetedEffectInfo targetEffect = (TargetedEffectInfo)effect;
                List<EffectTarget> temp = targetEffect.Targets.ToList();
                System.Collections.Immutable.ImmutableList<GameCard> cardList = System.Collections.Immutable.ImmutableList<GameCard>.Empty;
                foreach (EffectTarget target in temp)
                {
                    cardList = cardList.Add((state.GetCard<GameCard>(target.Id)));
                }
                foreach (GameCard card in cardList)
                {
                    // Each card except the last, compared by ToString, is followed by ", "; e.g.
                    // targets A, B and C give "A, B, C".
                    if (card.ToString() != cardList.Last().ToString())
                    {
                        cardsRecycled = cardsRecycled + card.Name + ", ";
                    }
                    else
                    {
                        cardsRecycled = cardsRecycled + card.Name;
                    }
                }
                // With no targets the string stays empty, which produces the no-cards text.
                if (cardsRecycled != string.Empty)
                {
                    return base.GetDescription(state) + "recycled: " + cardsRecycled;
                }
                else
                {
                    return base.GetDescription(state) + " Recycled no cards.";
                }
            }
            return base.GetDescription(state) + "resolved effect: " + state.EffectsQueue.First(e => e.Id == EffectContextId).Description ;
    	}

    	public override void SaveToHash(IDictionary<object, object> hash)
    	{
      		base.SaveToHash(hash);
      		hash["effectContextId"] = EffectContextId;
    	}

    	public override void LoadFromHash(IDictionary<object, object> hash)
    	{
      		base.LoadFromHash(hash);
      		EffectContextId = System.Convert.ToInt32(hash["effectContextId"]);
    	}
  	}
}
